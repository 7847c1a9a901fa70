/*
 * Lets the user edit the stroke thickness of a circular progress control through the text box
 * Text1. Setting Target loads the control's current thickness into Text1. The mouse wheel and two
 * buttons step that text as an integer, between 1 and half the control's height. Every text change
 * is parsed and written back to the control, so stepping takes effect at once, and any unparseable
 * text is replaced with "0".
 */
using CustomHardwareMonitorLib.Plugin;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// CircularProgressSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class CircularProgressSetting : UserControl, ISetting
    {
        CircularProgressControl _CircleProgressBar;
        public CircularProgressSetting()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The setter casts to CircularProgressControl, so any other IMoveControl throws here;
        /// writing Text1 fires Text1_TextChanged, which writes the same thickness back.
        /// </summary>
        public IMoveControl Target
        {
            get
            {
                return _CircleProgressBar;
            }
            set
            {
                _CircleProgressBar = (CircularProgressControl)value;
                Text1.Text = _CircleProgressBar.StrokeThickness.ToString();
            }
        }

        /// <summary>
        /// Wheel up increments while the value is below half the height, with no limit before a
        /// target is set; wheel down stops at 1, and a zero delta does nothing. Example: Height 40
        /// and text "19" gives "20", and the next wheel-up leaves it at 20 because 20 is not less
        /// than 20.
        /// </summary>
        private void Text1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (0 < e.Delta)
            {
                int i;
                if (int.TryParse(Text1.Text, out i))
                {
                    if (_CircleProgressBar == null || (_CircleProgressBar.Height / 2) > i)
                    {
                        i++;
                        Text1.Text = i.ToString();
                    }
                }
                else
                {
                    Text1.Text = "0";
                }
            }
            else
            if (e.Delta < 0)
            {
                int i;
                if (int.TryParse(Text1.Text, out i))
                {
                    if (1 < i)
                    {
                        i--;
                        Text1.Text = i.ToString();
                    }
                }
                else
                {
                    Text1.Text = "0";
                }
            }
        }

        /// <summary>
        /// Increment button with the same upper bound as wheel-up; it reads the target's Height, so
        /// Target must be set first.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int i;
            if (int.TryParse(Text1.Text, out i))
            {
                if ((_CircleProgressBar.Height / 2) > i)
                {
                    i++;
                    Text1.Text = i.ToString();
                }
            }
            else
            {
                Text1.Text = "0";
            }
        }

        /// <summary>
        /// Decrement button; like wheel-down, it never goes below 1.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            int i;
            if (int.TryParse(Text1.Text, out i))
            {
                if (1 < i)
                {
                    i--;
                    Text1.Text = i.ToString();
                }
            }
            else
            {
                Text1.Text = "0";
            }
        }

        /// <summary>
        /// Parses as double, so a typed decimal such as "2.5" reaches the control even though the
        /// step handlers only produce integers.
        /// </summary>
        private void Text1_TextChanged(object sender, TextChangedEventArgs e)
        {
            double i;
            if (_CircleProgressBar != null && double.TryParse(Text1.Text, out i))
            {
                _CircleProgressBar.StrokeThickness = i;
            }
        }
    }
}
