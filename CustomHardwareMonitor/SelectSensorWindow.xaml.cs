using OpenHardwareMonitor.Hardware;
using System.Windows;
using System.Windows.Controls;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// SelectSensorWindow.xaml の相互作用ロジック
    /// </summary>
    internal partial class SelectSensorWindow : Window
    {
        /// <summary>
        /// The chosen hardware and sensor; null until OK is pressed with a sensor selected.
        /// </summary>
        internal HardwareInfo SelectHardware;

        /// <summary>
        /// The given hardware and sensor (either may be null) start selected.
        /// </summary>
        internal SelectSensorWindow(Computer computer, IHardware hardware, ISensor sensor)
        {
            InitializeComponent();
            AddHardware(Tree.Items, computer.Hardware, hardware, sensor);
        }

        /// <summary>
        /// Adds each hardware with its SubHardware nested under it and its sensors as
        /// "Name｜SensorType".
        /// </summary>
        private void AddHardware(ItemCollection items, IHardware[] hardwares, IHardware hardware, ISensor sensor)
        {
            foreach (IHardware item in hardwares)
            {
                TreeViewItem hardwareItem = new TreeViewItem { Header = item.Name, Tag = item, IsExpanded = true };
                items.Add(hardwareItem);
                hardwareItem.IsSelected = item == hardware;
                AddHardware(hardwareItem.Items, item.SubHardware, hardware, sensor);
                foreach (ISensor itemSensor in item.Sensors)
                {
                    TreeViewItem sensorItem = new TreeViewItem { Header = itemSensor.Name + "｜" + itemSensor.SensorType.ToString(), Tag = itemSensor };
                    hardwareItem.Items.Add(sensorItem);
                    if (itemSensor == sensor)
                    {
                        sensorItem.IsSelected = true;
                    }
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Tree.SelectedItem is TreeViewItem item && item.Tag is ISensor sensor)
            {
                SelectHardware = new HardwareInfo((IHardware)((TreeViewItem)item.Parent).Tag, sensor);
                Close();
            }
        }
    }
}
