using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// AddControlWindow.xaml の相互作用ロジック
    /// </summary>
    internal partial class AddControlWindow : Window
    {
        private ControlWindow ControlWindow;
        /// <summary>
        /// Holds the listed types at the indexes of ControlList.
        /// </summary>
        private List<Type> Controls = new List<Type>();

        /// <summary>
        /// Lists each control type by its display name. A type made for a later version than this
        /// program is left out; one that names no version fits.
        /// </summary>
        internal AddControlWindow(Computer computer, ControlWindow controlWindow, List<Type> controls)
        {
            InitializeComponent();
            ControlWindow = controlWindow;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            foreach (Type type in controls)
            {
                ControlAttribute attribute = (ControlAttribute)Attribute.GetCustomAttribute(type, typeof(ControlAttribute));
                if (attribute.CustomHardwareMonitorVersion == null || (Version.TryParse(attribute.CustomHardwareMonitorVersion, out Version target) && target <= version))
                {
                    Controls.Add(type);
                    ControlList.Items.Add(attribute.DisplayName);
                }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (ControlList.SelectedIndex != -1)
            {
                ControlWindow.AddControl((IMoveControl)Activator.CreateInstance(Controls[ControlList.SelectedIndex]));
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
