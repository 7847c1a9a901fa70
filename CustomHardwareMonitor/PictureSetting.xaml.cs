/*
 * Lets the user choose how a picture panel stretches its image and replace that image with a copy
 * of a chosen file. Assigning Target sets the three stretch radio buttons to match the panel, and
 * the radio handler writes the choice back. Browsing fills the path box and a preview. Importing
 * copies that file into the program's folder under the lowest free Image number, tracked in the
 * shared ImageNames list. Target must be set before the click handlers run, since they use it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CustomHardwareMonitorLib.Plugin;
using Microsoft.Win32;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// PictureSetting.xaml の相互作用ロジック
    /// </summary>
    internal partial class PictureSetting : UserControl,ISetting
    {
        /// <summary>
        /// Static, so names are shared by every picture panel and no two imports get the same
        /// number. Each entry is the image's full path, as PictureControl.ImagePath gives it.
        /// </summary>
        internal static List<string> ImageNames = new List<string>();
        /// <summary>
        /// Stays null until Target receives a PictureControl.
        /// </summary>
        private PictureControl _Target;

        public PictureSetting()
        {
            this.InitializeComponent();
        }

        public IMoveControl Target
        {
            get =>this._Target;
            set
            {
                // Any other IMoveControl is ignored, so the previous target and button states
                // remain.
                if(value is PictureControl)
                {
                    _Target = (PictureControl)value;
                    // A stretch other than these three, such as Stretch.None, leaves every button
                    // as it was.
                    switch (_Target.Stretch)
                    {
                        case Stretch.Fill:
                            this.Fill.IsChecked = true;
                            break;
                        case Stretch.Uniform:
                            this.Uniform.IsChecked = true;
                            break;
                        case Stretch.UniformToFill:
                            this.UniformToFill.IsChecked = true;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Shared by all three radio buttons; the sender picks the mode.
        /// </summary>
        private void Fill_Click(object sender,RoutedEventArgs e)
        {
            if(sender==Fill)
            {
                _Target.Stretch = Stretch.Fill;
            }else if(sender == Uniform)
            {
                _Target.Stretch = Stretch.Uniform;
            }else if(sender == UniformToFill)
            {
                _Target.Stretch = Stretch.UniformToFill;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "画像ファイル(*.png;*.jpeg;*.bmp;*.tiff;*.gif;*.ico)|*.png;*.jpeg;*.bmp;*.tiff;*.gif;*.ico";
            if (openFileDialog.ShowDialog() == true && openFileDialog.FileName != "" && openFileDialog.FileName != null)
            {
                FilePathText.Text = openFileDialog.FileName;
                try
                {
                    // Loading the bitmap doubles as a check that the file is a readable image. On
                    // failure the path is cleared, so the import's File.Exists test then fails.
                    BitmapImage b = new BitmapImage(new Uri(FilePathText.Text, UriKind.Absolute));
                    PreviewControl.Source = b;
                }
                catch(Exception err)
                {
                    MessageBox.Show(err.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    FilePathText.Text = null;
                }
            }
        }

        /// <summary>
        /// When there is a file to import, deletes the previous copy only if this program imported
        /// it, and then frees its name so the search below can reuse it. A failed delete keeps the
        /// name in use.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(FilePathText.Text) && _Target.ImagePath != null && ImageNames.Contains(_Target.ImagePath))
            {
                try
                {
                    File.Delete(_Target.ImagePath);
                    ImageNames.Remove(_Target.ImagePath);
                }
                catch { }
            }
            // Finds the lowest unused number: with Image0 and Image2 taken, num stops at 1.
            int num = 0;
            while(true)
            {
                if (!ImageNames.Contains(Path.Combine(MainWindow.ThisDirectryPath, "Image" + num))) break;
                num++;
            }
            if (File.Exists(FilePathText.Text))
            {
                // The two-argument File.Copy throws if a file with this name already exists in the
                // folder.
                File.Copy(FilePathText.Text, Path.Combine(MainWindow.ThisDirectryPath, "Image" + num));
                // Only the bare name is assigned; the list then records whatever ImagePath returns
                // for it.
                _Target.ImagePath = "Image" + num;
                ImageNames.Add(_Target.ImagePath);
            }
        }
        private void Button_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
