/*
 * Edits the threshold list of an IValueControl, where each ValueData pairs a sensor Value with a
 * back and a front color. Assigning SettingTarget sorts the control's ColorChenge list into
 * descending Value order and mirrors it into ValueList as text with the sensor's unit, row for
 * row, so each handler uses ValueList.SelectedIndex to address ColorChenge directly. Selecting a
 * row loads its value, colors and alphas into the editor controls. Editing those controls writes
 * straight back into the selected entry, and a changed value moves the entry so the order holds.
 * WriteBack and ResetOnDeselect keep the handlers from reacting to changes that other handlers
 * make.
 */
using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// BaseSetting.xaml の相互作用ロジック
    /// </summary>
    partial class BaseSetting : UserControl
    {
        /// <summary>
        /// Shared OpenHardwareMonitor computer, handed to the sensor picker.
        /// </summary>
        Computer Computer;
        /// <summary>
        /// Working copies of the selected entry's colors. The color dialogs and alpha sliders
        /// change some channels here and then store the whole color back into the entry, so the
        /// other channels are kept.
        /// </summary>
        Color FrontColor;
        Color BackColor;
        /// <summary>
        /// Sensor type whose unit is appended to each row of ValueList.
        /// </summary>
        SensorType _SensorType;
        IValueControl _SettingTarget;
        /// <summary>
        /// Index selected on the previous SelectionChanged. Reselecting the same index skips
        /// reloading the editors.
        /// </summary>
        int after = -1;
        /// <summary>
        /// False while SelectionChanged fills the editors, so the TextChanged and slider handlers
        /// do not write those values back into the entry.
        /// </summary>
        bool WriteBack = true;
        /// <summary>
        /// Cleared by Value_TextChanged while it removes and reinserts the selected row, so the
        /// brief -1 selection does not blank the editors.
        /// </summary>
        bool ResetOnDeselect = true;



        /// <summary>
        /// Editors start disabled and white until a row is selected. SettingTarget has to be
        /// assigned before any button handler runs, since they all read _SettingTarget.
        /// </summary>
        internal BaseSetting()
        {
            Computer = MainWindow.computer;
            
            InitializeComponent();
            
            BackButton.Background = new SolidColorBrush(Colors.White);
            FrontButton.Background = new SolidColorBrush(Colors.White);
            BackColor = Colors.White;
            FrontColor = Colors.White;
            Value.IsEnabled = false;
            DelButton.IsEnabled = false;
            FrontButton.IsEnabled = false;
            BackButton.IsEnabled = false;
            A_BackSlider.IsEnabled = false;
            A_FrontSlider.IsEnabled = false;
        }

        /// <summary>
        /// Adds an entry with Value 0 to the end of both lists and selects it. Its colors are
        /// copied from the first entry whose Value is 0 or below, or from entry 0 when none is.
        /// Example: values 80, 0, -10 take the colors of the 0 entry at index 1. An empty list gets
        /// white on white.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            BackColor = Colors.White;
            FrontColor = Colors.White;
            int source = 0;
            for (int i = 0; i < _SettingTarget.ColorChenge.Count; i++)
            {
                if (_SettingTarget.ColorChenge[i].Value <= 0d)
                {
                    source = i;
                    break;
                }
            }
            // On an empty list source is still 0, so Insert places the entry at index 0.
            if (_SettingTarget.ColorChenge.Count == 0)
            {
                _SettingTarget.ColorChenge.Insert(source, new ValueData() { Value = 0d, BackColor = BackColor, FrontColor = FrontColor });
            }
            else
            {
                _SettingTarget.ColorChenge.Add(new ValueData() { Value = 0d, BackColor = _SettingTarget.ColorChenge[source].BackColor, FrontColor = _SettingTarget.ColorChenge[source].FrontColor });
            }
            ValueList.Items.Add("0" + UnitClass.Units[_SensorType]);
            // Selecting the new row fires SelectionChanged, which loads it into the editors.
            ValueList.SelectedIndex = ValueList.Items.Count - 1;
        }

        /// <summary>
        /// Changes only the unit used for rows added later; existing rows keep their text.
        /// </summary>
        public SensorType Sensor
        {
            get
            {
                return _SensorType;
            }
            set
            {
                _SensorType = value;
            }
        }

        private void ValueList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WriteBack = false;
            // Reloads only when the index really changed. With no row selected (-1) the second
            // branch runs instead.
            if (after != ValueList.SelectedIndex && ValueList.SelectedIndex != -1)
            {
                int index = ValueList.SelectedIndex;
                Value.IsEnabled = true;
                DelButton.IsEnabled = true;
                FrontButton.IsEnabled = true;
                BackButton.IsEnabled = true;
                A_BackSlider.IsEnabled = true;
                A_FrontSlider.IsEnabled = true;
                // The sliders hold transparency rather than alpha: A 255 shows as 0, A 200 as 55.
                A_FrontSlider.Value = 255 - _SettingTarget.ColorChenge[index].FrontColor.A;
                A_BackSlider.Value = 255 - _SettingTarget.ColorChenge[index].BackColor.A;
                Value.Text = _SettingTarget.ColorChenge[index].Value.ToString();
                BackButton.Background = new SolidColorBrush(SettingTarget.ColorChenge[ValueList.SelectedIndex].BackColor);
                FrontButton.Background =new SolidColorBrush(_SettingTarget.ColorChenge[ValueList.SelectedIndex].FrontColor);
                BackColor = _SettingTarget.ColorChenge[ValueList.SelectedIndex].BackColor;
                FrontColor = _SettingTarget.ColorChenge[ValueList.SelectedIndex].FrontColor;
            }
            else if (ResetOnDeselect && ValueList.SelectedIndex == -1)
            {
                // Nothing is selected, so the editors are disabled and blanked, unless
                // Value_TextChanged is in the middle of moving the row.
                Value.IsEnabled = false;
                DelButton.IsEnabled = false;
                FrontButton.IsEnabled = false;
                BackButton.IsEnabled = false;
                A_BackSlider.IsEnabled = false;
                A_FrontSlider.IsEnabled = false;
                Value.Text = "";
                BackButton.Background = Brushes.White;
                FrontButton.Background = Brushes.White;
                A_FrontSlider.Value = 0d;
                A_BackSlider.Value = 0d;
            }
            after = ValueList.SelectedIndex;
            WriteBack = true;
            if (ValueList.SelectedIndex != -1)
            {
                // Deleting is allowed only while more than two rows exist, which overrides the
                // enable above; DelButton_Click checks the same limit.
                DelButton.IsEnabled = ValueList.Items.Count > 2;
            }
            else
            {
                DelButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// When the text parses as a number, the selected entry is taken out of both lists, given
        /// the new value and reinserted before the first entry with a smaller value, which keeps
        /// the descending order. Example: 80, 50, 20 with 50 changed to 90 finds index 0 and gives
        /// 90, 80, 20. A value equal to an existing one goes after it. Text that does not parse
        /// changes nothing.
        /// </summary>
        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (WriteBack)
            {
                float newValue;
                if (float.TryParse(Value.Text,out newValue))
                {
                    // Removing the row below sets the selection to -1 and fires SelectionChanged.
                    // This flag stops that call from clearing the text box.
                    ResetOnDeselect = false;

                    var entry = SettingTarget.ColorChenge[ValueList.SelectedIndex];
                    _SettingTarget.ColorChenge.RemoveAt(ValueList.SelectedIndex);
                    ValueList.Items.RemoveAt(ValueList.SelectedIndex);

                    int index = 0;
                    for (; index < _SettingTarget.ColorChenge.Count; index++)
                    {
                        if (_SettingTarget.ColorChenge[index].Value < newValue)
                        {
                            break;
                        }
                    }
                    entry.Value = newValue;
                    _SettingTarget.ColorChenge.Insert(index, entry);
                    ValueList.Items.Insert(index, newValue.ToString() + UnitClass.Units[_SensorType]);
                    // Reselecting the row makes SelectionChanged reload the editors from the moved
                    // entry.
                    ValueList.SelectedIndex = index;
                    ResetOnDeselect = true;
                }
            }
        }

        /// <summary>
        /// Opens a Windows Forms color dialog and uses only its red, green and blue. Alpha comes
        /// from the back slider as 255 minus its value, so slider 55 gives A 200. The result is
        /// shown on the button and stored in the selected entry.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValueList.SelectedIndex != -1)
            {
                System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
                cd.AllowFullOpen = true;
                cd.SolidColorOnly = false;
                cd.FullOpen = true;
                cd.AnyColor = false;
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    BackColor.A = (byte)(255d - A_BackSlider.Value);
                    BackColor.R = cd.Color.R;
                    BackColor.G = cd.Color.G;
                    BackColor.B = cd.Color.B;
                    BackButton.Background = new SolidColorBrush(BackColor);
                    _SettingTarget.ColorChenge[ValueList.SelectedIndex].BackColor = BackColor;
                }
            }
        }

        /// <summary>
        /// Works like BackButton_Click, but for the front color and the front slider.
        /// </summary>
        private void FrontButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValueList.SelectedIndex != -1)
            {
                System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
                cd.AllowFullOpen = true;
                cd.SolidColorOnly = false;
                cd.FullOpen = true;
                cd.AnyColor = false;
                if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FrontColor.A = (byte)(255d - A_FrontSlider.Value);
                    FrontColor.R = cd.Color.R;
                    FrontColor.G = cd.Color.G;
                    FrontColor.B = cd.Color.B;
                    FrontButton.Background = new SolidColorBrush(FrontColor);
                    _SettingTarget.ColorChenge[ValueList.SelectedIndex].FrontColor = FrontColor;
                }
            }
        }

        /// <summary>
        /// Changes only the alpha of the back color and keeps the RGB last loaded or picked. It is
        /// skipped while SelectionChanged sets the slider.
        /// </summary>
        private void A_BackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (WriteBack)
            {
                if (ValueList.SelectedIndex != -1)
                {
                    BackColor.A = (byte)(255d - A_BackSlider.Value);
                    BackButton.Background = new SolidColorBrush(BackColor);
                    _SettingTarget.ColorChenge[ValueList.SelectedIndex].BackColor = BackColor;
                }
            }
        }

        /// <summary>
        /// Changes only the alpha of the front color and keeps its RGB. It is skipped while
        /// SelectionChanged sets the slider.
        /// </summary>
        private void A_FrontSlider_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (WriteBack)
            {
                if (ValueList.SelectedIndex != -1)
                {
                    FrontColor.A = (byte)(255d - A_FrontSlider.Value);
                    FrontButton.Background = new SolidColorBrush(FrontColor);
                    _SettingTarget.ColorChenge[ValueList.SelectedIndex].FrontColor = FrontColor;
                }
            }
        }

        /// <summary>
        /// Setting this replaces the control's ColorChenge with a new sorted list, rebuilds
        /// ValueList to match, and fills the labels and the unit from InfoData read as a
        /// HardwareInfo.
        /// </summary>
        public IValueControl SettingTarget
        {
            get
            {
                return _SettingTarget;
            }
            set
            {
                

                _SettingTarget = value;
                ValueList.Items.Clear();

                // Rebuilds ColorChenge in descending Value order with a selection sort, emptying
                // the old list as entries move across. Example: 20, 80, 50 becomes 80, 50, 20. An
                // empty list stays empty.
                List<ValueData> unsorted = value.ColorChenge;
                value.ColorChenge = new List<ValueData>();

                HardwareInfo info = value.InfoData as HardwareInfo;

                ValueData valueData = null;
                while (unsorted.Count != 0)
                {
                    for (int j = 0; j < unsorted.Count; j++)
                    {
                        if (valueData == null || valueData.Value < unsorted[j].Value)
                        {
                            valueData = unsorted[j];
                        }
                    }
                    value.ColorChenge.Add(valueData);
                    unsorted.Remove(valueData);
                    valueData = null;
                }

                _SettingTarget = value;
                for (int i = 0; i < value.ColorChenge.Count; i++)
                {
                    if (value.ColorChenge != null)
                    {
                        // Rows are added in ColorChenge order, so the indexes of both lists line
                        // up.
                        ValueList.Items.Add(value.ColorChenge[i].Value.ToString() + UnitClass.Units[info.SensorType]);
                    }
                }

                // The labels show None when the hardware or sensor cannot be resolved on this
                // computer.
                if (info.Hardware == null)
                {
                    NameLabel.Content = "ハードウェア:None";
                }
                else
                {
                    NameLabel.Content = "ハードウェア:" + info.Hardware.Name;
                }
                if (info.Sensor == null)
                {
                    SensorLabel.Content = "センサー:None";
                }
                else
                {
                    SensorLabel.Content = "センサー:" + info.Sensor.Name + "｜" + info.SensorType.ToString();
                }
                // Later rows added by Button_Click use this sensor type's unit.
                _SensorType = info.SensorType;

            }
        }

        /// <summary>
        /// Opens the sensor picker on the current hardware and sensor. If a choice was made,
        /// InfoData is replaced, the labels and unit follow it, and ValueList is rebuilt with the
        /// new unit. The threshold values themselves stay as they were.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var window = new SelectSensorWindow(Computer,((HardwareInfo)_SettingTarget.InfoData).Hardware, ((HardwareInfo)_SettingTarget.InfoData).Sensor);
            window.ShowDialog();
            if (window.SelectHardware != null)
            {
                NameLabel.Content = "ハードウェア:" + window.SelectHardware.Hardware.Name;
                SensorLabel.Content = "センサー:" + window.SelectHardware.Sensor.Name + "｜" + window.SelectHardware.SensorType.ToString();
                if (_SettingTarget != null)
                {
                    _SettingTarget.InfoData = window.SelectHardware;
                }
                Sensor = window.SelectHardware.SensorType;
                ValueList.Items.Clear();

                for (int i = 0; i < SettingTarget.ColorChenge.Count; i++)
                {
                    if (SettingTarget.ColorChenge != null)
                    {
                        ValueList.Items.Add(SettingTarget.ColorChenge[i].Value.ToString() + UnitClass.Units[((HardwareInfo)SettingTarget.InfoData).SensorType]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected entry from both lists at the same index and keeps at least two
        /// entries.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValueList.SelectedIndex != -1 && ValueList.Items.Count > 2)
            {
                SettingTarget.ColorChenge.RemoveAt(ValueList.SelectedIndex);
                ValueList.Items.RemoveAt(ValueList.SelectedIndex);
            }
        }
    }
}
