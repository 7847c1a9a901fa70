/*
 * Draws a scrolling, filled graph of the last 50 readings on Canvas1, over a grid of lines at
 * every tenth of its size. Each assignment to value turns the reading into a height percentage and
 * appends it to a fixed-length history. When ColorChenge has entries, its first and last entries
 * set the top and bottom of that scale. The graph Path is then rebuilt from scratch. BackSet sizes
 * the canvas to the control and redraws the grid on load, on resize and when VarBackColor changes;
 * it clears the canvas, so the graph stays hidden until the next value arrives.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using CustomHardwareMonitorLib.Plugin;
using CustomHardwareMonitorLib;
using OpenHardwareMonitor.Hardware;

namespace CustomHardwareMonitor
{
    [Control("グラフ", null, "1.3.0")]
    /// <summary>
    /// GraphControl.xaml の相互作用ロジック
    /// </summary>
    partial class GraphControl : UserControl,IValueControl, IMoveControl
    {
        private Brush _VarBackColor;
        /// <summary>背景の方眼線の色</summary>
        public Brush VarBackColor
        {
            get => _VarBackColor;
            set
            {
                _VarBackColor = value;
                // Grid lines take their stroke from _VarBackColor only when they are drawn, so the
                // new colour shows through this redraw.
                BackSet();
            }
        }
        private Brush _VarFrontColor;
        /// <summary>グラフの色</summary>
        public Brush VarFrontColor
        {
            get => _VarFrontColor;
            set
            {
                // Nothing is redrawn here; the new colour is picked up when the next value
                // rebuilds the path.
                _VarFrontColor = value;
            }
        }

        private double _value;

        /// <summary>
        /// Starts as 50 zeros, so the graph begins flat on the baseline. The value setter adds one
        /// entry and removes one per reading, which keeps the count at 50.
        /// </summary>
        private List<double> Data = new List<double>(new double[50]);
        private System.Windows.Shapes.Path myPath;

        public List<ValueData> ColorChenge { get; set; } = new List<ValueData>();

        public GraphControl()
        {
            InitializeComponent();
        }

        public double value {
            get=>this._value;
            set
            {
                // The raw reading is stored before any clamping, so the getter returns it as given
                // while only the plotted height is limited.
                this._value = value;
                // percent is the plotted height as a percentage of the canvas. It is the raw value
                // when there is no ColorChenge range.
                double percent = value;//段階式普通位置
                // When the value is at or above the last entry, it is clamped to the first entry
                // and mapped onto 0–100 between them. Example: last 20, first 70, value 45 gives
                // (45-20)/(70-20)*100 = 50. A value below the last entry, or a range of no width,
                // gives 0.
                if (ColorChenge.Count != 0)
                {
                    if (value>= ColorChenge[ColorChenge.Count - 1].Value)
                    {
                        if(ColorChenge.Count!=0 && ColorChenge[0].Value<value)
                        {
                            value = ColorChenge[0].Value;
                        }
                        percent = ColorChenge[0].Value == ColorChenge[ColorChenge.Count - 1].Value ? 0 : ((value - ColorChenge[ColorChenge.Count - 1].Value)) / ((ColorChenge[0].Value - ColorChenge[ColorChenge.Count - 1].Value)) * 100;
                    }
                    else
                    {
                        percent = 0;
                    }
                }
                else
                {
                    if (value >= 0)
                    {
                        if (ColorChenge.Count != 0 && ColorChenge[0].Value < value)
                        {
                            value = ColorChenge[0].Value;
                        }
                        percent = value;
                    }
                }
                Data.Add(percent);
                Data.RemoveAt(0);
                // The previous frame's path leaves the canvas before a new one replaces it, so one
                // graph path sits on top of the grid.
                Canvas1.Children.Remove(myPath);
                myPath = new System.Windows.Shapes.Path();
                myPath.Stroke = _VarFrontColor;
                myPath.Fill = _VarFrontColor;
                PathGeometry myPathGeometry = new PathGeometry();
                PathFigure myPathFigure = new PathFigure();
                // The figure starts at its default point (0,0); this unstroked move to the
                // bottom-left corner makes the outline begin on the baseline.
                myPathFigure.Segments.Add(new LineSegment(new Point(0, Canvas1.Height), false));

                // Fifty points leave 49 gaps; for example, a canvas 196 wide gives a step of 4 and
                // puts the newest reading at x = 196.
                double step = Canvas1.Width / (Data.Count - 1);
                // Heights are measured down from the top: on a canvas 100 high, 50 percent lands
                // at y = 50 and 0 percent at the bottom edge.
                for (int i = 0; i < Data.Count; i++)
                {
                    if (i != 0)
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(step * i, Canvas1.Height - Canvas1.Height * (Data[i] / 100)), true));
                    }
                    else
                    {
                        // The first point is reached unstroked from the corner, so the left edge
                        // gets no outline; every later point is stroked.
                        myPathFigure.Segments.Add(new LineSegment(new Point(step * i, Canvas1.Height - Canvas1.Height * (Data[i] / 100)), false));
                    }
                }
                // The closing moves to the bottom-right and back to the bottom-left are unstroked,
                // so Fill shades the area under the curve without outlining the baseline.
                myPathFigure.Segments.Add(new LineSegment(new Point(Canvas1.Width, Canvas1.Height), false));

                myPathFigure.Segments.Add(new LineSegment(new Point(0, Canvas1.Height), false));

                myPathGeometry.Figures.Add(myPathFigure);

                myPath.Data = myPathGeometry;
                Canvas1.Children.Add(myPath);
            }
        }

        public HardwareInfoBase InfoData { get; set; }

        public bool Select
        {
            set
            {
                if (value)
                {
                    // Selection tints the background a translucent red (alpha 40 of 255);
                    // deselecting sets it back to transparent.
                    Background = new SolidColorBrush(Color.FromArgb(40, 255, 25, 25));
                }
                else { Background = Brushes.Transparent; }
            }
        }

        public string DisplayName => "グラフ";

        /// <summary>
        /// Stored, but not read anywhere in this class.
        /// </summary>
        string IMoveControl.Data {get;set;}

        

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BackSet();
            myPath = new System.Windows.Shapes.Path();
            // The canvas holds a graph path from the start, which the first value assignment
            // replaces.
            Canvas1.Children.Add(myPath);
        }

        void IValueControl.ValueNone()
        {
            // Going through the setter pushes a zero reading into the history, so a missing value
            // scrolls the graph down to the baseline like any reading.
            value = 0;
        }

        void IMoveControl.Delete()
        {
        }

        private void BackSet()
        {
            // The canvas takes the control's Height and Width, which every grid and graph
            // coordinate is computed from.
            Canvas1.Height = Height;
            Canvas1.Width = Width;

            Canvas1.Children.Clear();
            //横線
            for (int i = 0; i < 11; i++)
            {

                // Eleven lines, i from 0 to 10, put one at each tenth, including both edges; for a
                // height of 100 they fall at y = 0, 10, …, 100.
                System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                line.Stroke = _VarBackColor;
                line.X1 = 0;
                line.Y1 = Canvas1.Height / 10 * i;
                line.Y2 = Canvas1.Height / 10 * i;
                line.X2 = Canvas1.Width;
                Canvas1.Children.Add(line);
            }
            //縦線
            for (int i = 0; i < 11; i++)
            {

                // Vertical lines follow the same tenths across the width; Y1 keeps its default of
                // 0, so each runs from the top edge to the bottom edge.
                System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                line.Stroke = _VarBackColor;
                line.Y2 = 0;
                line.X1 = Canvas1.Width / 10 * i;
                line.X2 = Canvas1.Width / 10 * i;
                line.Y2 = Canvas1.Height;
                Canvas1.Children.Add(line);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the grid follows the new size here; the graph path is rebuilt on the next
            // value.
            BackSet();
        }
    }
}
