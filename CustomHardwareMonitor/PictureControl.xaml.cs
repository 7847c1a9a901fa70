/*
 * Shows one image file in a WPF user control that can be selected and saved, with the saved state
 * kept in an ImageSave object. Setting ImagePath reads the file into MainImage and records only
 * its file name in ImageSave.Path. Data turns ImageSave into XML and back; when it is read back it
 * restores the stretch mode, reloads the image from the application directory and adds the path to
 * PictureSetting.ImageNames. Delete removes that file and the same entry again, and Select tints
 * the background to show selection.
 */
using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// PictureControl.xaml の相互作用ロジック
    /// </summary>
    [ControlAttribute("ピクチャーコントロール", typeof(PictureSetting),"1.3.0")]
    public partial class PictureControl : System.Windows.Controls.UserControl, IMoveControl
    {
        /// <summary>
        /// Full path of the loaded image, after it has been combined with
        /// MainWindow.ThisDirectryPath.
        /// </summary>
        string _Path = null;
        internal string ImagePath
        {
            get { return _Path; }
            set
            {
                // Null only clears the shown image; _Path and ImageSave.Path keep their previous
                // values.
                if (value == null)
                {
                    MainImage.Source = null;
                    return;
                }
                // Only the file name is saved, so saved data always points into the application
                // directory rather than to where the file came from.
                ImageSave.Path = System.IO.Path.GetFileName(value);
                // Path.Combine returns the second argument when it is rooted, so an absolute value
                // passes through unchanged.
                _Path = System.IO.Path.Combine(MainWindow.ThisDirectryPath, value);
                try
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    using (FileStream fileStream = System.IO.File.OpenRead(_Path))
                    {
                        bitmapImage.BeginInit();
                        // OnLoad decodes the whole stream during EndInit, so the file can be
                        // closed right after without leaving the image unreadable or the file
                        // locked.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = fileStream;
                        bitmapImage.EndInit();
                        fileStream.Close();
                    }
                    MainImage.Source = bitmapImage;
                }
                catch
                {
                    // A file that cannot be opened or decoded ends with no image shown; the
                    // recursion stops at once in the null branch.
                    ImagePath = null;
                }
            }
        }

        /// <summary>
        /// Removes the file at the full path and the matching ImageNames entry; nothing happens
        /// when no image was set.
        /// </summary>
        public void Delete()
        {
            if (ImagePath != null)
            {
                File.Delete(ImagePath);
                PictureSetting.ImageNames.Remove(ImagePath);
            }
        }

        /// <summary>
        /// The persisted state, replaced as a whole whenever Data is set.
        /// </summary>
        ImageSave ImageSave = new ImageSave();
        bool _Select = false;
        public PictureControl(string path)
        {
            // InitializeComponent must run first because the ImagePath setter writes to MainImage.
            InitializeComponent();
            ImagePath = path;
        }
        public PictureControl()
        {
            InitializeComponent();
        }

        public Type Setting { get { return typeof(PictureSetting); } }

        public bool Select
        {
            get { return _Select; }
            set
            {
                if (value)
                {
                    SolidColorBrush BackBrushSolid = new SolidColorBrush();
                    // An alpha of 40 out of 255 gives a faint red tint over the control.
                    BackBrushSolid.Color = Color.FromArgb(40, 255, 25, 25);
                    Grid.Background = BackBrushSolid;
                }
                else
                {
                    Grid.Background = null;
                }
                _Select = value;
            }
        }

        public string DisplayName { get { return "画像"; } }

        public Stretch Stretch
        {
            get { return ImageSave.Stretch; }
            set
            {
                // Kept in both places: ImageSave persists the mode and MainImage shows it.
                ImageSave.Stretch = value;
                MainImage.Stretch = value;
            }
        }
        public string Data
        {
            get { return XMLClass.ToXml(ImageSave); }
            set
            {
                ImageSave = XMLClass.FromXml<ImageSave>(value);
                MainImage.Stretch = ImageSave.Stretch;
                // A picture saved before any image was imported has no Path: it loads with no
                // image and adds nothing to PictureSetting.ImageNames.
                if (string.IsNullOrEmpty(ImageSave.Path))
                {
                    return;
                }
                // Only the file name of the saved path is used, so the image is looked up in the
                // application directory even if the XML holds a longer path.
                ImagePath = System.IO.Path.Combine(MainWindow.ThisDirectryPath, System.IO.Path.GetFileName(ImageSave.Path));
                PictureSetting.ImageNames.Add(ImagePath);
            }
        }
    }

    /// <summary>
    /// Plain public fields that XMLClass writes to and reads from the XML held in Data.
    /// </summary>
    public class ImageSave
    {
        public string Path;
        public Stretch Stretch = Stretch.Uniform;
    }
}
