/*
 * Loops the Movie media element: playback starts when the control loads, and each time the clip
 * ends it is rewound and played again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// Interaction logic for MovieControl.xaml
    /// </summary>
    internal partial class MovieControl : UserControl
    {
        public MovieControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Movie.MediaEnded += Media_MediaEnded;
            this.Movie.Play();
        }
        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero before calling Play restarts the clip from the beginning rather
            // than leaving it at its end.
            this.Movie.Position = new TimeSpan(0);
            this.Movie.Play();
        }
    }
}
