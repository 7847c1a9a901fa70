/*
 * Shows a topmost splash window that plays CustomHardwareMonitor.mp4 from the entry assembly's
 * folder and closes itself when the video ends. A 50 ms DispatcherTimer polls the playback
 * position and MainWindow.TaskEnd. While the task runs, the video loops between 1 s and 4.5 s.
 * Once it ends, playback jumps ahead to 2.867 s if needed and runs on to the end, where MediaEnded
 * sets End and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace CustomHardwareMonitor
{
    /// <summary>
    /// LoadingWindow.xaml の相互作用ロジック
    /// </summary>
    partial class LoadingWindow:Window
    {
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        MainWindow MainWindow;
        /// <summary>
        /// Set only in the MediaEnded handler, just before the window closes.
        /// </summary>
        internal bool End = false;
        internal LoadingWindow(MainWindow main)
        {
            MainWindow = main;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            try
            {
                var name = System.IO.Path.Combine(System.IO.Directory.GetParent(System.Reflection.Assembly.GetEntryAssembly().Location).FullName, @"CustomHardwareMonitor.mp4");
                CustomHardwareMonitor_mp4.Source = new Uri(name, UriKind.Absolute);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                dispatcherTimer.Start();
                // Manual is required for the Play call to start the MediaElement from code.
                CustomHardwareMonitor_mp4.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                CustomHardwareMonitor_mp4.Play();
                CustomHardwareMonitor_mp4.MediaEnded += CustomHardwareMonitor_mp4_MediaEnded;
            }
            catch (Exception e2)
            {
                // An exception skips the remaining steps, and in this code only MediaEnded closes
                // the window, so the window can stay open.
                MessageBox.Show(e2.Message);
            }
        }



        /// <summary>
        /// 有効にされているインターバルで発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Inside the stretch from 1 s to 2.867 s, a finished task jumps playback straight to
            // 2.867 s; from 2.867 s on, the video runs without jumps once TaskEnd is true.
            if (CustomHardwareMonitor_mp4.Position >= new TimeSpan(0, 0, 0, 1, 0) && CustomHardwareMonitor_mp4.Position < new TimeSpan(0, 0, 0, 2, 867))
            {
                if (MainWindow.TaskEnd)
                {
                    CustomHardwareMonitor_mp4.Position = new TimeSpan(0, 0, 0, 2, 867);
                }
            }
            // While the task runs, playback loops back from 4.5 s to 1 s.
            else if (!MainWindow.TaskEnd && CustomHardwareMonitor_mp4.Position >= new TimeSpan(0, 0, 0, 4, 500))
            {
                CustomHardwareMonitor_mp4.Position = new TimeSpan(0, 0, 0, 1, 1);
            }
        }

        private void CustomHardwareMonitor_mp4_MediaEnded(object sender, RoutedEventArgs e)
        {
            // End is set before the window closes, so anything checking it sees the splash as
            // finished. The position timer stops, and clearing Source releases the video file.
            End = true;
            dispatcherTimer.Stop();
            CustomHardwareMonitor_mp4.Close();
            CustomHardwareMonitor_mp4.Source = null;
            Close();
        }
    }
}
