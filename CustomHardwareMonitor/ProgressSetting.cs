/*
 * Settings panel that holds a progress bar and, on a radio button click, copies that button's
 * checked state into the bar's Side property; clicks do nothing until Target is set.
 */
using System;
using System.Windows.Controls;
using CustomHardwareMonitorLib.Plugin;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// ProgressSetting.xaml の相互作用ロジック
    /// </summary>
    internal partial class ProgressSetting : UserControl, ISetting
    {
        /// <summary>
        /// Null until Target is assigned.
        /// </summary>
        private ProgressBar ProgressBar;

        /// <summary>
        ///Progress Controlの設定
        /// </summary>
        public ProgressSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress Bar
        /// </summary>
        public IMoveControl Target
        {
            get
            { return ProgressBar; }
            // Any value that is not a ProgressBar throws InvalidCastException, while null passes
            // the cast and turns the click handler off again.
            set
            { ProgressBar = (ProgressBar)value; }
        }

        /// <summary>
        /// プログレスバーの位置(上・下)を変更
        /// </summary>
        private void RadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // 常駐型プログレーバーの位置変更に反映させる
            if (ProgressBar != null)
            { ProgressBar.Side = Rbutton.IsChecked.Value; }
        }
    }
}
