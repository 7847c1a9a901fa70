/*
 * Provides the settings window for the main hardware-monitor window, editing its controls,
 * appearance and startup options. ControlsList shows MainWindow.MainData.ValueNames in the same
 * order as MainData.ValueControls, so a list index is also an index into both collections.
 * Selecting an entry binds the numeric position boxes, the font panel, the shared BaseSetting
 * panel and an optional per-type panel (from ControlAttribute.SettingType) to that control. Most
 * handlers write straight into MainData and MainWindow. On closing, the XML form of MainData is
 * compared with MainWindow.NowData to decide whether to offer a save. A text file "OpenFile" in
 * App.AppDataPath holds newline-separated paths for the auto-open option.
 */
using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;
using Newtonsoft.Json;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomHardwareMonitor.Controls;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// Interaction logic for ControlWindow.xaml
    /// </summary>
    internal partial class ControlWindow : Window
    {
        /// <summary>
        /// The monitor window being edited; every change made here goes through it or its MainData.
        /// </summary>
        private MainWindow MainWindow;
        /// <summary>
        /// Shared settings panel for value controls. It moves between GridBase and SettingGrid
        /// depending on whether a per-type panel is shown beside it.
        /// </summary>
        private BaseSetting Setting;

        /// <summary>
        /// Bounding rectangle of the working areas of all screens, filled in by Window_Loaded.
        /// </summary>
        private int left, right, top, bottom;
        public Computer Computer = new Computer();
        private UpdateVisitor UpdateVisitor = new UpdateVisitor();
        /// <summary>
        /// Cache of per-type setting panels, one instance per SettingType, created the first time a
        /// control of that type is selected and reused afterwards.
        /// </summary>
        private Dictionary<Type, ISetting> Settings = new Dictionary<Type, ISetting>();

        /// <summary>
        /// CPU Total load sensor and its hardware as found by GetHard; stays null if no such sensor
        /// exists.
        /// </summary>
        private Tuple<ISensor, IHardware> Total;
        private AddControlWindow addControlWindow;
        /// <summary>
        /// The per-type panel currently shown, so it can be hidden before another one is shown.
        /// </summary>
        private ISetting Visible;

        /// <summary>
        /// The currently selected control; the numeric boxes and the timer act on it.
        /// </summary>
        private IMoveControl moveControl;

        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Media.Color WindowColor = System.Windows.Media.Colors.White;
        private PlugInManager plugInManager;

        /// <summary>
        /// Editing inputs start disabled and are enabled once a control is selected in
        /// ControlsList_SelectionChanged.
        /// </summary>
        internal ControlWindow(Computer computer, MainWindow mainWindow)
        {
            MainWindow = mainWindow;
            this.InitializeComponent();
            X_Numeric.IsEnabled = false;
            Y_Numeric.IsEnabled = false;
            Height_Numeric.IsEnabled = false;
            Width_Numeric.IsEnabled = false;
            ControlName.IsEnabled = false;
            X_Numeric.ValueChenge = X_Numeric_ValueChenge;
            Y_Numeric.ValueChenge = Y_Numeric_ValueChenge;
            Width_Numeric.ValueChenge = W_Numeric_ValueChenge;
            Height_Numeric.ValueChenge = H_Numeric_ValueChenge;
            Corner.IsChecked = mainWindow.Corner;
            Fixed.IsChecked = mainWindow.Fixed;
            VarCheckBox.IsChecked = MainWindow.MainData.VisibleTaskBar;

            Computer = computer;

            // NaN width and height let WPF size the panel to its grid cell instead of a fixed
            // size.
            Setting = new BaseSetting
            {
                Width = Double.NaN,
                Height = Double.NaN
            };

            Grid.SetRow(Setting, 1);
            GridBase.Children.Add(Setting);
            Setting.IsEnabled = false;
            Setting.Visibility = Visibility.Hidden;

            UP_Button.IsEnabled = false;
            Down_Button.IsEnabled = false;

            // 1000 ticks is 0.1 ms, so Timer_Tick runs on the next dispatcher pass after a resize,
            // and it stops itself after one run.
            timer.Interval = new TimeSpan(1000);
            timer.Tick += new EventHandler(Timer_Tick);
            Delete.IsEnabled = false;

            Bigging.IsChecked = MainWindow.MainData.Scale;
            Aspect.IsChecked = MainWindow.MainData.RatioRetention;
            TopCheckBox.IsChecked = MainWindow.MainData.TopMost;

            WindowColor = MainWindow.MainData.BackColor;

            MainColor.Background = new System.Windows.Media.SolidColorBrush(MainWindow.MainData.BackColor);
            // The slider holds the inverted alpha: an alpha of 200 shows as 55, and
            // Transparency1_ValueChanged reverses it.
            Transparency1.Value = 255 - MainWindow.MainData.BackColor.A;
            // The slider shows percent transparency: a stored Transparency (opacity) of 0.8 shows
            // as 20, and Slider_ValueChanged converts it back.
            Transparency2.Value = 100 - MainWindow.MainData.Transparency * 100;
            Administrator.IsChecked = MainWindow.MainData.Administrator;
            // Vtask means "hidden from taskbar", so it is the inverse of TaskBar.
            Vtask.IsChecked = !MainWindow.MainData.TaskBar;

            FontSettingControl.IsEnabled = false;

            FontSettingControl.MainData = MainWindow.MainData;
            // The file is created empty if missing so that ReadAllText does not throw.
            if (!File.Exists(Path.Combine(App.AppDataPath, "OpenFile")))
            {
                File.Create(Path.Combine(App.AppDataPath, "OpenFile")).Close();
            }
            List<string> openFiles = File.ReadAllText(Path.Combine(App.AppDataPath, "OpenFile")).Split('\n').ToList();
            // Walks backwards so RemoveAt does not skip entries. It drops empty lines, such as the
            // one after the trailing newline that JoinLines writes.
            for (int i = openFiles.Count - 1; i >= 0; i--)
            {
                if (openFiles[i] == "")
                {
                    openFiles.RemoveAt(i);
                }
            }
            // The checkbox is ticked only when this file's exact path is in the list.
            if (openFiles.Contains(MainWindow.ThisFilePath))
            {
                AutoOpenCheckBox.IsChecked = true;
            }
        }

        /// <summary>
        /// 選択を変更する
        /// </summary>
        /// <param name="value"></param>
        internal void SelectChenge(UserControl value)
        {
            // IndexOf gives -1 for a control not in the list, which clears the selection and takes
            // the -1 branch of ControlsList_SelectionChanged.
            ControlsList.SelectedIndex = MainWindow.MainData.ValueControls.IndexOf(value);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first entry means no display; entry i + 1 stands for screen i.
            LiveWallpaperSetting.Items.Clear();
            LiveWallpaperSetting.Items.Add("なし");
            var screens = System.Windows.Forms.Screen.AllScreens;
            // Starts from the first screen and widens to cover all of them: a screen spanning
            // 0..1920 plus one spanning -1280..0 give left -1280 and right 1920.
            left = screens[0].WorkingArea.Left;
            right = screens[0].WorkingArea.Right;
            top = screens[0].WorkingArea.Top;
            bottom = screens[0].WorkingArea.Bottom;
            for (int i = 0; i < screens.Length; i++)
            {
                if (left > screens[i].WorkingArea.Left)
                {
                    left = screens[i].WorkingArea.Left;
                }
                if (right < screens[i].WorkingArea.Right)
                {
                    right = screens[i].WorkingArea.Right;
                }
                if (top > screens[i].WorkingArea.Top)
                {
                    top = screens[i].WorkingArea.Top;
                }
                if (bottom < screens[i].WorkingArea.Bottom)
                {
                    bottom = screens[i].WorkingArea.Bottom;
                }
                LiveWallpaperSetting.Items.Add(new ComboBoxItem() { Content = "ディスプレイ" + (i + 1).ToString() });
            }
            // In desktop mode, display n selects entry n + 1. If that display no longer exists,
            // the first display (entry 1) is chosen instead.
            if (MainWindow.MainData.Desktop)
            {
                if (screens.Length > MainWindow.MainData.Display)
                {
                    LiveWallpaperSetting.SelectedIndex = MainWindow.MainData.Display + 1;
                }
                else
                {
                    LiveWallpaperSetting.SelectedIndex = 1;
                }
            }
            else
            {
                LiveWallpaperSetting.SelectedIndex = 0;
            }
            // Sensors are refreshed before searching for CPU Total.
            Computer.Accept(UpdateVisitor);
            GetHard(Computer.Hardware);
            // Filled in ValueNames order, which keeps list indexes aligned with ValueControls.
            for (int i = 0; i < MainWindow.MainData.ValueNames.Count; i++)
            {
                ControlsList.Items.Add(MainWindow.MainData.ValueNames[i]);
            }
        }

        /// <summary>
        /// Copies the position and size of the given control into the numeric boxes and enables
        /// them, but only when it is the selected control; other controls are ignored.
        /// </summary>
        internal void ControlMove(Control userControl)
        {
            if (moveControl == userControl)
            {
                X_Numeric.IsEnabled = true;
                Y_Numeric.IsEnabled = true;
                Height_Numeric.IsEnabled = true;
                Width_Numeric.IsEnabled = true;
                X_Numeric.NumericValue = Canvas.GetLeft(userControl);
                Y_Numeric.NumericValue = Canvas.GetTop(userControl);
                Height_Numeric.NumericValue = userControl.Height;
                Width_Numeric.NumericValue = userControl.Width;
            }
        }

        /// <summary>
        /// Only UserControl instances can be positioned; the canvas left offset is set directly
        /// from the box.
        /// </summary>
        private void X_Numeric_ValueChenge(NumericUpDown numericUpDown)
        {
            if (moveControl is UserControl control)
            {
                Canvas.SetLeft(control, numericUpDown.NumericValue);
            }
        }

        private void Y_Numeric_ValueChenge(NumericUpDown numericUpDown)
        {
            if (moveControl is UserControl control)
            {
                Canvas.SetTop(control, numericUpDown.NumericValue);
            }
        }

        /// <summary>
        /// After the width changes, the timer is started so the boxes are re-read from the control
        /// once layout has applied the new size.
        /// </summary>
        private void W_Numeric_ValueChenge(NumericUpDown numericUpDown)
        {
            if (moveControl is UserControl control)
            {
                control.Width = numericUpDown.NumericValue;
                timer.Start();
            }
        }

        private void H_Numeric_ValueChenge(NumericUpDown numericUpDown)
        {
            if (moveControl is UserControl control)
            {
                control.Height = numericUpDown.NumericValue;

                timer.Start();
            }
        }

        /// <summary>
        /// Re-reads the selected control into the boxes, then stops, so the timer fires once per
        /// change.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            ControlMove(moveControl as UserControl);
            ControlMove(moveControl as UserControl);

            timer.Stop();
        }

        /// <summary>
        /// Visits only the top-level hardware entries. When several sensors match, the last one
        /// wins; if none match, Total keeps its previous value.
        /// </summary>
        private void GetHard(IHardware[] hardwares)
        {
            for (int h = 0; h < hardwares.Length; h++)
            {
                GetHard(hardwares[h].Sensors, hardwares[h]);
            }
        }

        private void GetHard(ISensor[] sensors, IHardware hardware)
        {
            for (int s = 0; s < sensors.Length; s++)
            {
                // The match needs both the exact name "CPU Total" and the Load sensor type.
                if (sensors[s].Name == "CPU Total" && sensors[s].SensorType == SensorType.Load)
                {
                    Total = new Tuple<ISensor, IHardware>(sensors[s], hardware);
                }
            }
        }

        /// <summary>
        /// The add-control window gets the controls found in the plugin assemblies listed in
        /// MainData.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            addControlWindow = new AddControlWindow(Computer, this, DllClass.GetControls(DllClass.PlugInToDlls(MainWindow.MainData.PluginAssemblyDatas)));
            addControlWindow.Show();
        }

        /// <summary>
        /// Inserts after the current selection; with no selection (index -1) it inserts at position
        /// 0. A null name means MainWindow rejected the control, and then nothing else happens.
        /// </summary>
        public void AddControl(IValueControl control)
        {
            if (control is UserControl)
            {
                string name = MainWindow.InsertControl(ControlsList.SelectedIndex + 1, control);
                if (name != null)
                {
                    // The index is saved before the insert because inserting can shift
                    // SelectedIndex.
                    int Index = ControlsList.SelectedIndex;

                    ControlsList.Items.Insert(ControlsList.SelectedIndex + 1, name);
                    // Without a CPU Total load sensor the control starts with no sensor.
                    control.InfoData = new HardwareInfo(Total?.Item2, Total?.Item1);
                    // A control without color thresholds gets two default entries with values 100
                    // and 0.
                    if (control.ColorChenge.Count == 0)
                        control.ColorChenge.AddRange(new List<ValueData> { new ValueData() { Value = 100 }, new ValueData() { Value = 0 } });
                    // Selecting the new item runs ControlsList_SelectionChanged for it.
                    ControlsList.SelectedIndex = Index + 1;
                }
            }
        }

        /// <summary>
        /// Value controls are routed to the other overload. Every control is placed at (10, 10) on
        /// the canvas, even when the insert is rejected.
        /// </summary>
        public void AddControl(IMoveControl control)
        {
            if (control is IValueControl)
            {
                AddControl(control as IValueControl);
            }
            else if (control is UserControl)
            {
                // Unlike the value-control overload, the selection moves on even when MainWindow
                // returns a null name.
                int Index = ControlsList.SelectedIndex;
                string name = MainWindow.InsertControl(ControlsList.SelectedIndex + 1, control);
                if (name != null)
                {
                    ControlsList.Items.Insert(ControlsList.SelectedIndex + 1, name);
                }
                ControlsList.SelectedIndex = Index + 1;
            }
            Canvas.SetLeft((control as UserControl), 10);
            Canvas.SetTop((control as UserControl), 10);

        }

        /// <summary>
        /// Binds every editor to the chosen control. The lookup goes by name through ValueNames, so
        /// ValueNames and ValueControls must stay parallel.
        /// </summary>
        private void ControlsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int Index = ControlsList.SelectedIndex;
            // No selection: editing is disabled and the previous control is told it is no longer
            // selected.
            if (Index == -1)
            {
                Setting.IsEnabled = false;
                FontSettingControl.FontControl = null;
                moveControl.Select = false;
                GridBase.IsEnabled = false;
                return;
            }
            GridBase.IsEnabled = true;
            Setting.IsEnabled = true;
            ControlName.IsEnabled = true;
            ControlName.Text = (string)ControlsList.SelectedItem;
            if (MainWindow.MainData.ValueControls[MainWindow.MainData.ValueNames.IndexOf((string)ControlsList.SelectedItem)] is IMoveControl userControl)
            {
                // Controls without a ControlAttribute stop here, leaving moveControl and the
                // panels as they were for the previous selection.
                if (!(System.Attribute.GetCustomAttribute(userControl.GetType(), typeof(CustomHardwareMonitorLib.Plugin.ControlAttribute)) is CustomHardwareMonitorLib.Plugin.ControlAttribute myAttribute))
                {
                    return;
                }
                moveControl = userControl;
                ControlMove((Control)userControl);
                if (userControl is IFontControl fontControl)
                {
                    FontSettingControl.IsEnabled = true;
                    FontSettingControl.MainData = MainWindow.MainData;

                    FontSettingControl.FontControl = fontControl;

                }
                else
                {
                    FontSettingControl.FontControl = null;
                    FontSettingControl.IsEnabled = false;
                }
                // A type's panel is created once through its parameterless constructor and must be
                // a UserControl implementing ISetting. Value controls get it in SettingGrid row 0
                // next to BaseSetting; other controls get it in GridBase row 1.
                if (myAttribute.SettingType != null && !(Settings.ContainsKey(myAttribute.SettingType)))
                {
                    object obj = Activator.CreateInstance(myAttribute.SettingType);
                    Settings.Add(myAttribute.SettingType, (ISetting)obj);
                    UserControl panel = (UserControl)obj;
                    if (userControl is IValueControl)
                    {
                        SettingGrid.Children.Add(panel);
                        Grid.SetRow(panel, 0);
                        panel.Width = Double.NaN;
                        panel.Height = Double.NaN;
                        panel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        GridBase.Children.Add(panel);
                        Grid.SetRow(panel, 1);
                        panel.Width = Double.NaN;
                        panel.Height = Double.NaN;
                        panel.Visibility = Visibility.Hidden;
                    }
                }
                // Hides the per-type panel of the previous selection before a new one may be
                // shown.
                if (Visible != null)
                {
                    ((UserControl)Visible).Visibility = Visibility.Hidden;
                    Visible = null;
                }
                MainWindow.SelectControl(userControl);
                // Value controls always use the shared BaseSetting panel.
                if (userControl is IValueControl value)
                {
                    Setting.SettingTarget = value;
                    Setting.Visibility = Visibility.Visible;

                    if (myAttribute.SettingType != null)
                    {
                        ((UserControl)Settings[myAttribute.SettingType]).Visibility = this.Visibility;
                        Settings[myAttribute.SettingType].Target = userControl;
                        // With a per-type panel, BaseSetting is moved into SettingGrid so both
                        // show together; without one it is moved back into GridBase.
                        if (GridBase.Children.Contains(Setting))
                        {
                            GridBase.Children.Remove(Setting);
                            SettingGrid.Children.Add(Setting);
                        }
                        Visible = Settings[myAttribute.SettingType];

                        Grid.SetColumn(Setting, 1);
                        Grid.SetRow(Setting, 1);
                    }
                    else
                    {
                        if (SettingGrid.Children.Contains(Setting))
                        {
                            SettingGrid.Children.Remove(Setting);
                            GridBase.Children.Add(Setting);
                        }
                        Grid.SetColumn(Setting, 1);
                        Grid.SetRow(Setting, 1);
                    }
                }
                else
                {
                    // Other controls show only their per-type panel, and BaseSetting is hidden.
                    if (myAttribute.SettingType != null)
                    {
                        ((UserControl)Settings[myAttribute.SettingType]).Visibility = this.Visibility;
                        Settings[myAttribute.SettingType].Target = userControl;
                        Visible = Settings[myAttribute.SettingType];

                        Grid.SetColumn(Setting, 1);
                        Grid.SetRow(Setting, 1);
                    }
                    Setting.Visibility = Visibility.Hidden;
                }
                Delete.IsEnabled = true;
                Down_Button.IsEnabled = true;
                UP_Button.IsEnabled = true;

                // The Up and Down buttons are disabled at the first and last positions of the
                // list.
                if (Index == ControlsList.Items.Count - 1)
                {
                    Down_Button.IsEnabled = false;
                }
                if (Index == 0)
                {
                    UP_Button.IsEnabled = false;
                }
                if (Index == -1)
                {
                    UP_Button.IsEnabled = false;
                    Down_Button.IsEnabled = false;
                    Delete.IsEnabled = false;
                }
            }

        }

        /// <summary>
        /// Moves the selected control up one place. MainWindow reorders its data first, then the
        /// two list items are swapped and the selection follows; index 0 does nothing.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            int Index = ControlsList.SelectedIndex;
            if (Index > 0)
            {

                MainWindow.ControlUpIndex(MainWindow.MainData.ValueControls[MainWindow.MainData.ValueNames.IndexOf(ControlsList.Items[Index].ToString())]);
                var item = ControlsList.Items[Index];
                ControlsList.Items[Index] = ControlsList.Items[Index - 1];
                ControlsList.Items[Index - 1] = item;
                ControlsList.SelectedIndex = Index - 1;
            }
        }

        /// <summary>
        /// Moves the selected control down one place in the same way; the last item does nothing.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            int Index = ControlsList.SelectedIndex;
            if (Index != -1 && Index + 1 < ControlsList.Items.Count)
            {
                MainWindow.ControlDownIndex(MainWindow.MainData.ValueControls[MainWindow.MainData.ValueNames.IndexOf(ControlsList.Items[Index].ToString())]);
                var item = ControlsList.Items[Index];
                ControlsList.Items[Index] = ControlsList.Items[Index + 1];
                ControlsList.Items[Index + 1] = item;
                ControlsList.SelectedIndex = Index + 1;
            }
        }

        /// <summary>
        /// Deletes by list index directly, which relies on list order matching ValueControls and
        /// ValueNames. The control's own Delete runs before it is removed from the canvas and both
        /// collections.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int Index = ControlsList.SelectedIndex;
            if (Index != -1)
            {
                ((IMoveControl)MainWindow.MainData.ValueControls[Index]).Delete();
                MainWindow.Move.Children.Remove(MainWindow.MainData.ValueControls[Index]);
                MainWindow.MainData.ValueControls.RemoveAt(Index);
                MainWindow.MainData.ValueNames.RemoveAt(Index);

                ControlsList.Items.RemoveAt(Index);
            }
        }

        /// <summary>
        /// When elevation is switched on while not running as administrator, the user is asked
        /// whether to save; the save runs only on Yes and only if MainData differs from NowData.
        /// Both MainWindow.loopEnd and App.Administrator are then set.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (Administrator.IsChecked == true)
            {
                MainWindow.MainData.Administrator = true;
                if (!App.IsAdministrator())
                {
                    if (MessageBox.Show("一度終了されます\n保存しますか?", "警告", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        if (MainWindow.NowData != XMLClass.ToXml(MainWindow.MainData))
                        {
                            // Open is set before saving so the saved data carries it.
                            MainWindow.MainData.Open = true;
                            MainWindow.Save();
                        }
                    }
                    MainWindow.loopEnd = true;
                    App.Administrator = true;
                }
            }
            else
            {
                // Switching off warns only when the process is currently elevated.
                MainWindow.MainData.Administrator = false;
                if (App.IsAdministrator())
                {
                    MessageBox.Show("管理者権限から戻すと一部のデータが取得できなくなる可能性があります", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                App.Administrator = false;
            }

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A transparency of 30 gives an opacity of 0.7, which is applied and stored.
            double opacity = (100 - Transparency2.Value) / 100;
            MainWindow.Opacity = opacity;

            MainWindow.MainData.Transparency = opacity;
        }

        /// <summary>
        /// RGB comes from the dialog and alpha from the Transparency1 slider: a slider value of 55
        /// gives A = 200.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            cd.AllowFullOpen = true;
            cd.SolidColorOnly = false;
            cd.FullOpen = true;
            cd.AnyColor = false;
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // WindowColor is a struct field, so its channels are changed in place before the
                // brush is built from it.
                WindowColor.A = (byte)(255 - Transparency1.Value);
                WindowColor.R = cd.Color.R;
                WindowColor.G = cd.Color.G;
                WindowColor.B = cd.Color.B;
                ((Button)sender).Background = new System.Windows.Media.SolidColorBrush(WindowColor);
                MainWindow.BackColor = WindowColor;
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            MainWindow.Topmost = (bool)((CheckBox)sender).IsChecked;
            MainWindow.MainData.TopMost = MainWindow.Topmost;
        }

        private void Transparency1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only alpha changes; the RGB picked earlier is kept.
            WindowColor.A = (byte)(255 - Transparency1.Value);
            MainColor.Background = new System.Windows.Media.SolidColorBrush(WindowColor);
            MainWindow.BackColor = WindowColor;
        }

        /// <summary>
        /// Clears scaling, then records the current window size as the base size.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            MainWindow.ScaleNone();
            MainWindow.MainData.BaseSize.Height = MainWindow.Height;
            MainWindow.MainData.BaseSize.Width = MainWindow.Width;
        }

        private void CheckBox_Click_2(object sender, RoutedEventArgs e)
        {
            // Turning ratio retention on first calls MainWindow.Setting.
            if ((bool)((CheckBox)sender).IsChecked)
            {
                MainWindow.Setting();
                MainWindow.MainData.RatioRetention = true;
            }
            else
            {
                MainWindow.MainData.RatioRetention = false;
            }
        }

        private void CheckBox_Click_3(object sender, RoutedEventArgs e)
        {
            if ((bool)((CheckBox)sender).IsChecked)
            {
                // Turning scaling on records the current window size as the base that scaling is
                // measured from.
                MainWindow.MainData.BaseSize.Height = MainWindow.Height;
                MainWindow.MainData.BaseSize.Width = MainWindow.Width;
                MainWindow.MainData.Scale = true;
            }
            else
            {
                MainWindow.MainData.Scale = false;
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Save();
        }

        /// <summary>
        /// Close raises Window_Closing, which compares MainData with NowData again after this save.
        /// </summary>
        private void saveEnd_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Save();
            Close();
        }

        /// <summary>
        /// Child windows are closed first, with any exception ignored. The unsaved-data prompt
        /// appears only when the XML of MainData differs from NowData, and ControlClose runs in
        /// every branch.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (addControlWindow != null)
                {
                    addControlWindow.Close();
                }
                if (plugInManager != null)
                {
                    plugInManager.Close();
                }
            }
            catch { }
            MainWindow.MainData.SaveSetting();
            if (MainWindow.NowData != XMLClass.ToXml(MainWindow.MainData))
            {
                if (MessageBox.Show("データが保存されていない場合データが削除されます。\n保存しますか？", "警告", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    MainWindow.Save();
                    MainWindow.ControlClose();
                }
                else
                {
                    MainWindow.ControlClose();
                }
            }
            else
            {
                MainWindow.ControlClose();
            }
        }

        private void Bigging_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Aspect_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Re-reads the file on each click and adds or removes this file's path to match the
        /// checkbox. It also copies the checkbox state into MainData.AutoSave.
        /// </summary>
        private void AutoOpenCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(Path.Combine(App.AppDataPath, "OpenFile")))
            {
                File.Create(Path.Combine(App.AppDataPath, "OpenFile")).Close();
            }
            List<string> openFiles = File.ReadAllText(Path.Combine(App.AppDataPath, "OpenFile")).Split('\n').ToList();
            for (int i = openFiles.Count - 1; i >= 0; i--)
            {
                if (openFiles[i] == "")
                {
                    openFiles.RemoveAt(i);
                }
            }
            // The file is rewritten only when membership actually changes.
            if (openFiles.Contains(MainWindow.ThisFilePath))
            {
                if (!AutoOpenCheckBox.IsChecked.Value)
                {
                    openFiles.Remove(MainWindow.ThisFilePath);
                    File.WriteAllText(Path.Combine(App.AppDataPath, "OpenFile"), JoinLines(openFiles));
                }
            }
            else
            {
                if (AutoOpenCheckBox.IsChecked.Value)
                {
                    openFiles.Add(MainWindow.ThisFilePath);
                    File.WriteAllText(Path.Combine(App.AppDataPath, "OpenFile"), JoinLines(openFiles));
                }
            }
            MainWindow.MainData.AutoSave = AutoOpenCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Each path is followed by "\n", so the text ends with a newline and an empty list gives
        /// an empty string; readers drop the resulting blank entry.
        /// </summary>
        private string JoinLines(List<string> paths)
        {
            string text = "";
            for (int i = 0; i < paths.Count; i++)
            {
                text += paths[i] + "\n";
            }
            return text;
        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            // The picker is modal; whatever SelectHardware holds when it closes is assigned to
            // MainWindow.
            SelectSensorWindow selectSensorWindow = new SelectSensorWindow(Computer, null,null);
            selectSensorWindow.ShowDialog();
            MainWindow.HardwareInfo = selectSensorWindow.SelectHardware;
        }

        private void CheckBox_Click_4(object sender, RoutedEventArgs e)
        {
            MainWindow.MainData.VisibleTaskBar = ((CheckBox)sender).IsChecked.Value;
        }

        private void CheckBox_Click_5(object sender, RoutedEventArgs e)
        {
            // Vtask hides both this window and the main window from the taskbar.
            ShowInTaskbar = !Vtask.IsChecked.Value;
            MainWindow.MainData.TaskBar = !Vtask.IsChecked.Value;
            MainWindow.ShowInTaskbar = !Vtask.IsChecked.Value;
        }

        private void Fixed_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Fixed = Fixed.IsChecked.Value;
        }

        private void Corner_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Corner = Corner.IsChecked.Value;
        }

        private void Administrator_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            FontManager fontManager = new FontManager(MainWindow.MainData);
            fontManager.ShowDialog();
            // After the modal font manager closes, clearing the selection runs the -1 branch of
            // ControlsList_SelectionChanged.
            ControlsList.SelectedIndex = -1;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Kept in a field so Window_Closing can close it.
            plugInManager = new PlugInManager(MainWindow.MainData, this);
            plugInManager.ShowDialog();
        }

        /// <summary>
        /// Refreshes the sensors and the CPU Total lookup, rebuilds the list from ValueNames, then
        /// has MainWindow reload its controls.
        /// </summary>
        internal void ReLoad()
        {
            Computer.Accept(UpdateVisitor);
            GetHard(Computer.Hardware);
            ControlsList.Items.Clear();
            for (int i = 0; i < MainWindow.MainData.ValueNames.Count; i++)
            {
                ControlsList.Items.Add(MainWindow.MainData.ValueNames[i]);
            }
            MainWindow.ReLoadControlOnly();
        }

        /// <summary>
        /// Entry 0 sets Display to -1 and turns desktop mode off; entry k selects display k - 1.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LiveWallpaperSetting.SelectedIndex > 0)
            {
                MainWindow.MainData.Display = LiveWallpaperSetting.SelectedIndex - 1;
                MainWindow.MainData.Desktop = true;

            }
            else
            {
                MainWindow.MainData.Display = -1;
                MainWindow.MainData.Desktop = false;

            }
        }
        /// <summary>
        /// The last accepted name, put back when a duplicate is typed.
        /// </summary>
        private string after = "";
        /// <summary>
        /// Set while the box is being restored so the TextChanged event raised by that restore is
        /// skipped.
        /// </summary>
        private bool recall = false;
        /// <summary>
        /// With names [A, B] and B selected, typing "A" gives textIndex 0, which differs from 1, so
        /// the old text returns with an error. Typing "C" gives -1, which renames B. Typing the
        /// control's own name changes nothing.
        /// </summary>
        private void ControlName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (recall)
            {
                recall = false;
                return;
            }
            int textIndex = MainWindow.MainData.ValueNames.IndexOf(ControlName.Text);
            if (textIndex != ControlsList.SelectedIndex && textIndex != -1)
            {
                recall = true;
                ControlName.Text = after;
                MessageBox.Show("存在する名前です", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            int selectIndex = ControlsList.SelectedIndex;
            if(textIndex != selectIndex)
            {
                // Renames both the stored name and the list item. Replacing the item can drop the
                // selection, so it is set again.
                MainWindow.MainData.ValueNames[selectIndex] = ControlName.Text;
                ControlsList.Items[selectIndex] = ControlName.Text;
                ControlsList.SelectedIndex = selectIndex;
                

            }
            after = ControlName.Text;

        }

        private void ControlName_TextInput(object sender, TextCompositionEventArgs e)
        {

        }
    }
}
