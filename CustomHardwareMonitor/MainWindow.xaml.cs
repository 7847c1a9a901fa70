using CustomHardwareMonitor.Ipc;
using CustomHardwareMonitor.Update;
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every hardware group is on. It is opened before any layout is read, since HardwareInfo
        /// takes it in its constructor.
        /// </summary>
        internal static Computer computer;
        /// <summary>
        /// The full path of the open layout file (.cmoni).
        /// </summary>
        internal static string ThisFilePath;
        /// <summary>
        /// The work folder that holds the open layout's own files, with no trailing separator.
        /// </summary>
        internal static string ThisDirectryPath;
        /// <summary>
        /// Where plug-ins are installed.
        /// </summary>
        internal static string DllsDirectory;
        /// <summary>
        /// While false, closing asks nothing.
        /// </summary>
        internal static bool CloseOk = true;

        internal MainData MainData;
        /// <summary>
        /// MainData as XML, taken after SaveSetting at load and at each save. The editor compares
        /// it with the current data to find unsaved changes.
        /// </summary>
        internal string NowData;
        /// <summary>
        /// True once the layout is loaded.
        /// </summary>
        internal bool TaskEnd;
        /// <summary>
        /// Ends the update loop.
        /// </summary>
        internal bool loopEnd;
        internal HardwareInfo HardwareInfo;

        private ControlWindow controlWindow;
        private UserControl dragControl;
        private Point dragPoint;
        /// <summary>
        /// Width over height, kept while RatioRetention is set; taken in Setting.
        /// </summary>
        private double ratio = 1;
        private bool ratioChenge;
        /// <summary>
        /// True while the window lies behind the desktop icons.
        /// </summary>
        private bool desktop;

        public MainWindow()
        {
            InitializeComponent();
            ThisFilePath = Path.GetFullPath(App.Args[0]);
            DllsDirectory = Path.Combine(App.AppDataPath, "PlugIns");
            Directory.CreateDirectory(DllsDirectory);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // One instance per layout file: where the file's channel is taken, the instance that
            // has it open is asked to open its editor, and this one ends.
            try
            {
                App.ipcServer = new IpcServer(ThisFilePath);
            }
            catch (RemotingException)
            {
                App.ipcClient = new IpcClient(ThisFilePath);
                App.ipcClient.RemoteObject.OpenEdit = DateTime.Now;
                CloseOk = false;
                Close();
                return;
            }
            DateTime openEdit = App.ipcServer.RemoteObject.OpenEdit;

            // A missing layout is first written from the default one, so the first run opens
            // Default.cmoni.
            if (!File.Exists(ThisFilePath))
            {
                File.WriteAllBytes(ThisFilePath, Properties.Resources.Default);
            }
            ThisDirectryPath = Path.Combine(Path.GetTempPath(), "CustomHardwareMonitor", Guid.NewGuid().ToString());
            ZipFile.ExtractToDirectory(ThisFilePath, ThisDirectryPath);

            // The loading window's setting is read ahead, so that it shows while the hardware opens.
            string mainData = File.ReadAllText(Path.Combine(ThisDirectryPath, "MainData.xml"));
            if ((bool?)XDocument.Parse(mainData).Root.Element("VisibleLoadWindow") == true)
            {
                App.LoadingWindow = new LoadingWindow(this);
                App.LoadingWindow.Show();
            }
            computer = new Computer { MainboardEnabled = true, CPUEnabled = true, RAMEnabled = true, GPUEnabled = true, FanControllerEnabled = true, HDDEnabled = true };
            await Task.Run(() => computer.Open());

            MainData = XMLClass.FromXml<MainData>(mainData);
            // A plug-in whose folder is gone comes back from the layout's own copy.
            foreach (PluginAssemblyData plugin in MainData.PluginAssemblyDatas)
            {
                if (!Directory.Exists(plugin.Path))
                {
                    plugin.Path = Path.Combine(DllsDirectory, plugin.CopySourcePath);
                    Directory.CreateDirectory(plugin.Path);
                    foreach (string file in Directory.GetFiles(Path.Combine(ThisDirectryPath, "PlugIns", plugin.CopySourcePath)))
                    {
                        File.Copy(file, Path.Combine(plugin.Path, Path.GetFileName(file)), true);
                    }
                }
            }
            MainData.LoadSetting();
            PlaceControls();
            Setting();
            DesktopSetting();
            App.Administrator = MainData.Administrator;
            // Open is set by the save before an elevated restart: it is written back cleared, so
            // the editor opens once.
            bool open = MainData.Open;
            MainData.Open = false;
            MainData.SaveSetting();
            NowData = XMLClass.ToXml(MainData);
            TaskEnd = true;
            if (open)
            {
                Save();
                OpenEdit();
            }
            CheckUpdate();

            // The readings are refreshed about once a second; the controls are set on this thread.
            while (!loopEnd)
            {
                // Another launch of this file asks for the editor.
                if (App.ipcServer.RemoteObject.OpenEdit != openEdit)
                {
                    openEdit = App.ipcServer.RemoteObject.OpenEdit;
                    OpenEdit();
                }
                await Task.Run(() => computer.Accept(new UpdateVisitor()));
                foreach (UserControl control in MainData.ValueControls)
                {
                    if (control is IValueControl valueControl)
                    {
                        ISensor sensor = (valueControl.InfoData as HardwareInfo)?.Sensor;
                        if (sensor != null && sensor.Value.HasValue)
                        {
                            ControlMove.ChengeValue(valueControl, sensor.Value.Value);
                        }
                        else
                        {
                            valueControl.ValueNone();
                        }
                    }
                }
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Puts MainData.ValueControls onto Move, each where it was saved. A control whose type
        /// was not found is left out with its name, so ValueControls, ValueNames and Move keep
        /// the same indexes.
        /// </summary>
        private void PlaceControls()
        {
            for (int i = MainData.ValueControls.Count - 1; i >= 0; i--)
            {
                if (MainData.ValueControls[i] == null)
                {
                    MainData.ValueControls.RemoveAt(i);
                    MainData.ValueNames.RemoveAt(i);
                    continue;
                }
                Canvas.SetLeft(MainData.ValueControls[i], MainData.controlDatas[i].Left);
                Canvas.SetTop(MainData.ValueControls[i], MainData.controlDatas[i].Top);
                Move.Children.Insert(0, MainData.ValueControls[i]);
            }
        }

        /// <summary>
        /// Applies MainData's window settings.
        /// </summary>
        internal void Setting()
        {
            WindowState = WindowState.Normal;
            Width = MainData.Width;
            Height = MainData.Height;
            Left = MainData.X;
            Top = MainData.Y;
            Background = new SolidColorBrush(MainData.BackColor);
            Opacity = MainData.Transparency;
            Topmost = MainData.TopMost;
            ShowInTaskbar = MainData.TaskBar;
            EditButton.Visibility = MainData.VisibleButton ? Visibility.Visible : Visibility.Collapsed;
            if (MainData.IsMax)
            {
                WindowState = WindowState.Maximized;
            }
            ratio = Width / Height;
            ApplyScale(new Size(Width, Height));
        }

        /// <summary>
        /// With Scale, the controls scale by the window size over BaseSize.
        /// </summary>
        private void ApplyScale(Size size)
        {
            if (MainData.Scale && MainData.BaseSize.Width > 0 && MainData.BaseSize.Height > 0)
            {
                Move.LayoutTransform = new ScaleTransform(size.Width / MainData.BaseSize.Width, size.Height / MainData.BaseSize.Height);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MainData == null)
            {
                return;
            }
            // With RatioRetention, the side that was not dragged follows the other.
            if (MainData.RatioRetention && !ratioChenge)
            {
                ratioChenge = true;
                if (e.WidthChanged)
                {
                    Height = e.NewSize.Width / ratio;
                }
                else
                {
                    Width = e.NewSize.Height * ratio;
                }
                ratioChenge = false;
            }
            ApplyScale(e.NewSize);
        }

        /// <summary>
        /// Desktop shows the window behind the desktop icons on screen Display, over its working
        /// area while VisibleTaskBar, else over its whole bounds. Without it the window comes back
        /// as a window of its own.
        /// </summary>
        private void DesktopSetting()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (MainData.Desktop)
            {
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                System.Windows.Forms.Screen screen = screens[MainData.Display >= 0 && MainData.Display < screens.Length ? MainData.Display : 0];
                System.Drawing.Rectangle area = MainData.VisibleTaskBar ? screen.WorkingArea : screen.Bounds;
                System.Drawing.Rectangle virtualScreen = System.Windows.Forms.SystemInformation.VirtualScreen;
                Win32.SetParent(handle, Win32.GetWorkerW());
                // The WorkerW spans the virtual screen, so the position is taken from its corner.
                Win32.SetWindowPos(handle, IntPtr.Zero, area.X - virtualScreen.X, area.Y - virtualScreen.Y, area.Width, area.Height, Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE);
                desktop = true;
            }
            else if (desktop)
            {
                Win32.SetParent(handle, IntPtr.Zero);
                desktop = false;
                Setting();
            }
        }

        /// <summary>
        /// Offers the newest version on the update list named by the config file's UpdateUrl. After
        /// a No, an entry not newer than the one refused isn't offered again.
        /// </summary>
        private async void CheckUpdate()
        {
            string url = ConfigurationManager.AppSettings["UpdateUrl"];
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            List<UpdateAppClass> updates = await Task.Run(() => UpdateAppClass.Analysis(url));
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            UpdateAppClass newest = updates?.Where(item => Version.TryParse(item.AppName, out Version itemVersion) && itemVersion > version).OrderBy(item => new Version(item.AppName)).LastOrDefault();
            if (newest == null)
            {
                return;
            }
            string path = Path.Combine(App.AppDataPath, "UpdateData.xml");
            UpdateData updateData = File.Exists(path) ? XMLClass.FromXml<UpdateData>(File.ReadAllText(path)) : new UpdateData();
            if (updateData.SkipUpdate && newest.UpdateDate <= updateData.UpdateTime)
            {
                return;
            }
            updateData.UpdateTime = newest.UpdateDate;
            updateData.SkipUpdate = MessageBox.Show(newest.Text + "\n\nダウンロードページを開きますか？", "アップデート", MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes;
            File.WriteAllText(path, XMLClass.ToXml(updateData));
            if (!updateData.SkipUpdate)
            {
                Process.Start(newest.DownloadURL);
            }
        }

        /// <summary>
        /// Outside edit mode a left-drag moves the window unless Fixed. With Corner, a move that
        /// ends near an edge of the screen's working area snaps to it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (controlWindow != null || Fixed)
            {
                return;
            }
            DragMove();
            if (Corner)
            {
                Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
                double left = area.Left / toDevice.M11, top = area.Top / toDevice.M22, right = area.Right / toDevice.M11, bottom = area.Bottom / toDevice.M22;
                if (Math.Abs(Left - left) < 20)
                {
                    Left = left;
                }
                else if (Math.Abs(Left + ActualWidth - right) < 20)
                {
                    Left = right - ActualWidth;
                }
                if (Math.Abs(Top - top) < 20)
                {
                    Top = top;
                }
                else if (Math.Abs(Top + ActualHeight - bottom) < 20)
                {
                    Top = bottom - ActualHeight;
                }
            }
        }

        /// <summary>
        /// Writes MainData into the layout file.
        /// </summary>
        internal void Save()
        {
            MainData.SaveSetting();
            MainData.X = Left;
            MainData.Y = Top;
            MainData.Width = Width;
            MainData.Height = Height;
            MainData.IsMax = WindowState == WindowState.Maximized;
            string mainData = XMLClass.ToXml(MainData);
            File.WriteAllText(Path.Combine(ThisDirectryPath, "MainData.xml"), mainData);
            string temp = ThisFilePath + ".tmp";
            File.Delete(temp);
            ZipFile.CreateFromDirectory(ThisDirectryPath, temp);
            File.Copy(temp, ThisFilePath, true);
            File.Delete(temp);
            NowData = mainData;
        }

        /// <summary>
        /// Returns the controls to 1:1.
        /// </summary>
        internal void ScaleNone()
        {
            Move.LayoutTransform = Transform.Identity;
        }

        internal Color BackColor
        {
            set
            {
                Background = new SolidColorBrush(value);
                MainData.BackColor = value;
            }
        }

        internal bool Fixed
        {
            get { return MainData.Fixed; }
            set { MainData.Fixed = value; }
        }

        internal bool Corner
        {
            get { return MainData.Corner; }
            set { MainData.Corner = value; }
        }

        /// <summary>
        /// Inserts the control at index into ValueControls, ValueNames and Move. The name is the
        /// type's display name, made unique among ValueNames. A control that is no UserControl
        /// gives null and nothing is inserted.
        /// </summary>
        internal string InsertControl(int index, IMoveControl control)
        {
            if (!(control is UserControl userControl))
            {
                return null;
            }
            string baseName = Attribute.GetCustomAttribute(control.GetType(), typeof(ControlAttribute)) is ControlAttribute attribute ? attribute.DisplayName : control.GetType().Name;
            string name = baseName;
            for (int i = 2; MainData.ValueNames.Contains(name); i++)
            {
                name = baseName + i;
            }
            MainData.ValueControls.Insert(index, userControl);
            MainData.ValueNames.Insert(index, name);
            Move.Children.Insert(index, userControl);
            return name;
        }

        internal void ControlUpIndex(UserControl control)
        {
            SwapControl(control, -1);
        }

        internal void ControlDownIndex(UserControl control)
        {
            SwapControl(control, 1);
        }

        /// <summary>
        /// Swaps the control with its neighbour step away in ValueControls, ValueNames and the
        /// drawing order.
        /// </summary>
        private void SwapControl(UserControl control, int step)
        {
            int index = MainData.ValueControls.IndexOf(control);
            int other = index + step;
            string name = MainData.ValueNames[index];
            MainData.ValueControls.RemoveAt(index);
            MainData.ValueNames.RemoveAt(index);
            Move.Children.Remove(control);
            MainData.ValueControls.Insert(other, control);
            MainData.ValueNames.Insert(other, name);
            Move.Children.Insert(other, control);
        }

        internal void SelectControl(IMoveControl control)
        {
            foreach (UserControl item in MainData.ValueControls)
            {
                ((IMoveControl)item).Select = item == control;
            }
        }

        /// <summary>
        /// Rebuilds the controls on Move from MainData.
        /// </summary>
        internal void ReLoadControlOnly()
        {
            MainData.SaveSetting();
            Move.Children.Clear();
            MainData.ValueControls.Clear();
            MainData.LoadSetting();
            PlaceControls();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            OpenEdit();
        }

        internal void OpenEdit()
        {
            if (controlWindow != null)
            {
                controlWindow.Activate();
                return;
            }
            controlWindow = new ControlWindow(computer, this);
            controlWindow.Show();
            ResizeMode = ResizeMode.CanResizeWithGrip;
            App.ipcServer.RemoteObject.Edit = true;
        }

        /// <summary>
        /// Leaves edit mode.
        /// </summary>
        internal void ControlClose()
        {
            controlWindow = null;
            dragControl = null;
            SelectControl(null);
            ResizeMode = ResizeMode.NoResize;
            App.ipcServer.RemoteObject.Edit = false;
            DesktopSetting();
        }

        private void End_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// While the editor is open, a click selects a control and a drag moves it.
        /// </summary>
        private void Move_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (controlWindow == null)
            {
                return;
            }
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is UserControl && MainData.ValueControls.Contains((UserControl)element)))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            if (element == null)
            {
                return;
            }
            dragControl = (UserControl)element;
            dragPoint = e.GetPosition(dragControl);
            controlWindow.SelectChenge(dragControl);
            Move.CaptureMouse();
            e.Handled = true;
        }

        private void Move_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragControl == null)
            {
                return;
            }
            Point point = e.GetPosition(Move);
            Canvas.SetLeft(dragControl, point.X - dragPoint.X);
            Canvas.SetTop(dragControl, point.Y - dragPoint.Y);
            controlWindow.ControlMove(dragControl);
        }

        private void Move_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragControl = null;
            Move.ReleaseMouseCapture();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The editor asks whether to save what is not saved yet.
            if (CloseOk && controlWindow != null)
            {
                controlWindow.Close();
            }
            loopEnd = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (computer != null)
            {
                computer.Close();
            }
            try
            {
                Directory.Delete(ThisDirectryPath, true);
            }
            catch { }
        }
    }
}
