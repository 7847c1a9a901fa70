/*
 * Draws a number as a circular progress bar made of two arcs, a background and a foreground, and
 * registers itself through ControlAttribute with CircularProgressSetting as its settings type.
 * Setting value turns the input into a percentage using the ColorChenge list. That list's first
 * entry acts as the top of the range and its last entry as the bottom. The percentage is then
 * passed to CircleProgressBar.SetValue for both arcs. The size handler keeps the control square
 * and remembers the last size it applied in AfterSize, and Data saves and restores only the
 * foreground stroke thickness as XML.
 */
using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// CircularProgressControl.xaml の相互作用ロジック
    /// </summary>
    [ControlAttribute("円形プログレスバー", typeof(CircularProgressSetting), "1.3.0")]
    public partial class CircularProgressControl : UserControl, IValueControl, IMoveControl
    {
        /// <summary>
        /// ウィンドサイズが変更中態かを調べる
        /// </summary>
        private bool Chenge;
        /// <summary>
        /// 表示される値。0以上がON
        /// </summary>
        private double _value;
        /// <summary>
        /// Hardware source set through InfoData; this class only stores and returns it.
        /// </summary>
        private HardwareInfoBase _Hardware;
#region IValueControl

        

        /// <summary>
        /// 最終実行ウィンドサイズ
        /// </summary>
        System.Windows.Size AfterSize = new System.Windows.Size(400, 400);
        /// <summary>
        /// 値が変化に連動して変化するColor
        /// </summary>
        private List<ValueData> _ColorChenge = new List<ValueData>();
        /// <summary>
        /// わからぬ、でも返還と互換のため、入れる
        /// </summary>
        public string Data
        {
            // Serializes the foreground arc's thickness, the same value the StrokeThickness
            // property reads.
            get { return XMLClass.ToXml<double>(this.StrokeThickness); }
            set
            {
                try
                {
                    // A parse failure is swallowed and the current thickness stays unchanged; the
                    // background arc's thickness is never set here.
                    this.foregroundBar.StrokeThickness = XMLClass.FromXml<double>(value);
                }
                catch { }
            }
        }

        /// <summary>
        /// 削除される場合に実行される
        /// </summary>
        public void Delete()
        {
        }

        /// <summary>
        /// 値がない場合、0を表示する、OFFの状態を表示する
        /// </summary>
        public void ValueNone()
        {
            // Goes through the value setter. With an empty ColorChenge this draws 0; otherwise it
            // draws only when the last entry's Value is at most 0.
            value = 0;
        }

#endregion
        public CircularProgressControl()
        {
            // Builds foregroundBar, backgroundBar and circleProgressBar from the XAML, which every
            // property that touches them depends on.
            InitializeComponent();
        }
        /// <summary>
        /// Returns the same settings type as the ControlAttribute on the class.
        /// </summary>
        public Type Setting
        {
            get
            {
                return typeof(CircularProgressSetting);
            }
        }
        /// <summary>
        /// 背景色を設定
        /// </summary>
        public Brush VarBackColor
        {
            get
            {
                return this.backgroundBar.Stroke;
            }
            set
            {
                this.backgroundBar.Stroke = value;
            }
        }
        /// <summary>
        /// 値が変化に連動して変化するColor
        /// </summary>
        public List<ValueData> ColorChenge
        {
            // Replacing the list takes effect on the next value assignment; the arcs are not
            // redrawn here.
            get { return _ColorChenge; }
            set { _ColorChenge = value; }
        }

        /// <summary>
        /// 前景色を設定
        /// </summary>
        public Brush VarFrontColor
        {
            get
            {
                return this.foregroundBar.Stroke;
            }
            set
            {
                this.foregroundBar.Stroke = value;
            }
        }

        /// <summary>
        /// バーの太さ
        /// </summary>
        public double StrokeThickness
        {
            // Reads and writes only the foreground arc; the background keeps its own thickness.
            get { return this.foregroundBar.StrokeThickness; }
            set { this.foregroundBar.StrokeThickness = value; }
        }

        /// <summary>
        /// 表示される値
        /// </summary>
        public double value
        {
            get { return _value; }
            set
            {
                // The raw input is stored before any capping, so the getter can return a number
                // above the range even though the bar is drawn full.
                _value = value;
                //ColorChengeの変数に値があるかを調べ" があればcount=0以上 " ない場合は0
                if (ColorChenge.Count != 0)                                                                     //ColorChengeに変数があるか調べる
                {
                    //さらに値が最小の値以上ならば
                    if (value >= ColorChenge[ColorChenge.Count-1].Value)                                            //値>=ColorChengeに格納された最小値であり
                    {
                        //もう一度ColorChengeの変数に値があるかを調べる、そしてvalueが最大値を超えるか調べる
                        if (ColorChenge.Count != 0 && ColorChenge[0].Value < value)                             //ColorChengeに変数がある、そしてvalueが最大値を超えるか調べる
                        {
                            // Assigns the setter's parameter, not the property, so this only caps
                            // the number used for drawing and causes no recursive set.
                            value = ColorChenge[0].Value;                                                           //値が最大値を超えるので戻して、バーを表示する
                        }
                        //計算してバーを表示する
                        // A range of no width (one entry, or first and last equal) shows 0, as in
                        // Progressbar, instead of 0/0.
                        double percent = ColorChenge[0].Value == ColorChenge[ColorChenge.Count - 1].Value ? 0 : (value - ColorChenge[ColorChenge.Count - 1].Value) / (ColorChenge[0].Value - ColorChenge[ColorChenge.Count - 1].Value) * 100;
                        // Example with ColorChenge Values 80 then 20: input 50 gives
                        // (50-20)/(80-20)*100 = 50, and input 120 is capped to 80, giving 100.
                        // Input 10 is below the last entry, so neither arc is redrawn.
                        CircleProgressBar.SetValue(ref foregroundBar, percent, true);    //極値の間で計算して表示
                        CircleProgressBar.SetValue(ref backgroundBar, percent, false); //極値の間で計算して表示
                    }
                }
                else//ColorChengeに変数がない場合
                {
                    // With no ColorChenge entries the input is passed on unscaled, where the
                    // branch above passes a percentage; a negative input leaves both arcs as they
                    // were.
                    if (value >= 0)                                                                             //値>=0であり
                    {
                        if (ColorChenge.Count != 0 && ColorChenge[0].Value < value)                             //ColorChengeに変数がある、そしてvalueが最大値を超えるか調べる
                        {
                            value = ColorChenge[0].Value;                                                           //値が最大値を超えるので戻して、バーを表示する
                        }  
                        // Both arcs get the same number, and only the final flag differs between
                        // the foreground and background calls.
                        CircleProgressBar.SetValue(ref foregroundBar, value, true);                              //バーを相対的な値で表示する
                        CircleProgressBar.SetValue(ref backgroundBar, value, false);                            //バーを相対的な値で表示する
                    }
                }
            }
        }
        /// <summary>
        /// サイズ変更イベント、そもUserControlで使用できなかったので、ここを実行するようにしている
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //制御変数が不成立の場合
            if (!Chenge)
            {
                //高さ、長さ共に厚さ*2以上の場合
                if (StrokeThickness * 2 <= this.Width && StrokeThickness * 2 <= this.Height)
                {
                    //制御変数を成立させる
                    Chenge = true;
                    //変数Horizontalを作り入れる
                    double Horizontal = System.Math.Abs(this.Width - AfterSize.Width);
                    //変数Verticalを作り入れる
                    double Vertical = System.Math.Abs(this.Height - AfterSize.Height);
                    //前の値より、幅の変化が高さの変化より大きければ
                    if (Horizontal > Vertical)
                    {
                        //幅を優先的に高さと幅を大きく変化させる
                        AfterSize.Height = this.Width;
                        // Example: with AfterSize 400x400, a resize to 500x420 gives Horizontal
                        // 100 and Vertical 20, so the control becomes 500x500.
                        AfterSize.Width = this.Width;
                    }
                    else
                    {
                        //高さを優先的に高さと幅を大きく変化させる
                        AfterSize.Height = this.Height;
                        // Ties also land here, so equal changes in both directions follow the
                        // height.
                        AfterSize.Width = this.Height;
                    }
                    //大きくした値を取得して変化させる
                    this.Height = AfterSize.Height;
                    // Applies the square to both the control and circleProgressBar. Chenge is true
                    // only while these assignments run, and while it is set the handler does
                    // nothing.
                    this.Width = AfterSize.Width;
                    circleProgressBar.Height = AfterSize.Height;
                    circleProgressBar.Width = AfterSize.Width;
                    //制御変数を消す
                    Chenge = false;
                }
                else//高さか幅が厚さ*2未満ならば
                {
                    // Reached when a side is shorter than two stroke widths, or when Width or
                    // Height is unset (NaN makes the comparison false). The control then snaps
                    // back to the last applied square, which starts at 400x400.
                    this.Height = AfterSize.Height;
                    this.Width = AfterSize.Width;
                }
            }
        }

        /// <summary>
        /// 選択する場合に実行する
        /// </summary>
        public bool Select
        {
            set
            {
                if (value)
                {
                    // True paints circleProgressBar with a fixed translucent brush to mark it as
                    // selected, and false resets the background to null.
                    System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush();
                    brush.Color = System.Windows.Media.Color.FromArgb(0x28, 0xff, 0x19, 0x19);
                    circleProgressBar.Background = brush;
                }
                else
                {
                    circleProgressBar.Background = null;
                }
            }
        }
        /// <summary>
        /// リストに表示される名称
        /// </summary>
        public string DisplayName
        {
            // Same text as the name given in ControlAttribute.
            get { return "円形プログレスバー"; }
        }

        /// <summary>
        /// マウスの左ダウンを感知
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// マウスの左アップを感知
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public HardwareInfoBase InfoData
        {
            get
            {
                return _Hardware;
            }
            set
            {
                _Hardware = value;
            }
        }
    }
}
