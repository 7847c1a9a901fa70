/*
 * Serializable snapshot of one control placed on the canvas: its type name, position, size, font,
 * threshold list, sensor reference and plug-in string data. The public constructor reads these
 * from a live control, and the private parameterless constructor serves XML serialization. Load
 * later creates a control of the same type from the listed plug-ins and applies the saved settings
 * to it.
 */
using CustomHardwareMonitorLib;
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomHardwareMonitor
{
    public class ControlData
    {
        /// <summary>
        /// Every captured type is appended, repeats included. XmlIgnore keeps this list out of
        /// saved files.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public static List<Type> Types = new List<Type>();

        public double Left;
        public double Top;
        public List<ValueData> valueDatas;
        public string TypeString;
        public System.Guid id;
        public HardwareInfo HardwareInfo;
        public double Height;
        public double Width;
        /// <summary>
        /// Defaults used when the control has no font settings; 700 is the OpenType weight for
        /// Bold.
        /// </summary>
        public string FontName = "Meiryo UI";
        public int FontWeightValue = 700;
        public string FontStyleString = "Normal";
        public double FontSize = 12;
        public string StringData = "";

        /// <summary>
        /// A target that is not a UserControl leaves all fields at their defaults.
        /// </summary>
        internal ControlData(IMoveControl target, string data)
        {
            if (target is UserControl)
            {
                Types.Add(target.GetType());
                UserControl userControl = (UserControl)target;
                TypeString = target.GetType().FullName;
                // id is the GUID of the type, so it is the same for every instance of that type.
                id = target.GetType().GUID;
                Height = userControl.Height;
                Width = userControl.Width;
                if (target is IValueControl)
                {
                    IValueControl valueControl = (IValueControl)target;
                    this.valueDatas = valueControl.ColorChenge;
                    this.HardwareInfo = valueControl.InfoData as HardwareInfo;
                }
                if (target is IFontControl fontControl)
                {
                    // Stored relative to ThisDirectryPath with its "#Family" part, since the work
                    // folder is a new one on each open. Load treats exactly "Meiryo UI" as a
                    // family name and any other value as a path under ThisDirectryPath.
                    this.FontName = fontControl.FontFamily.Source.Replace(MainWindow.ThisDirectryPath, "");
                    this.FontWeightValue = fontControl.FontWeight.ToOpenTypeWeight();
                    this.FontStyleString = fontControl.FontStyle.ToString();
                    this.FontSize = fontControl.FontSize;
                }
                StringData = data;
                // Position comes from the attached Canvas.Left and Canvas.Top properties.
                Left = Canvas.GetLeft(userControl);
                Top = Canvas.GetTop(userControl);
            }
        }

        /// <summary>
        /// Parameterless form for the XML serializer.
        /// </summary>
        private ControlData()
        {

        }

        /// <summary>
        /// Returns null when no plug-in provides the type. Left and Top are not applied here.
        /// </summary>
        internal IMoveControl Load(List<PluginAssemblyData> pluginAssemblyDatas)
        {
            IMoveControl valueControl = DllClass.GetValueControl(TypeString, DllClass.PlugInToDlls(pluginAssemblyDatas));
            if (valueControl == null)
            {
                // A second try with CustomMonitor replaced by CustomHardwareMonitor in the type
                // name, so names saved in that form still resolve.
                valueControl = DllClass.GetValueControl(TypeString.Replace("CustomMonitor","CustomHardwareMonitor"), DllClass.PlugInToDlls(pluginAssemblyDatas));
            }
            // A type that is no longer found (its plug-in was removed) gives null.
            if (valueControl == null)
            {
                return null;
            }
            if (valueControl is IValueControl value)
            {
                value.ColorChenge = valueDatas;
                value.InfoData = HardwareInfo;
            }
            if (valueControl is IFontControl fontControl)
            {

                if ("Meiryo UI" == FontName)
                {
                    fontControl.FontFamily = new FontFamily(FontName);
                }
                else
                {
                    fontControl.FontFamily = new FontFamily(MainWindow.ThisDirectryPath + FontName);
                }
                // FontWeight is rebuilt from the stored OpenType number, such as 700 for Bold.
                fontControl.FontWeight = System.Windows.FontWeight.FromOpenTypeWeight(FontWeightValue);
                System.Windows.FontStyle fontStyle = System.Windows.FontStyles.Normal;
                // Style names other than the three listed fall back to Normal.
                switch (FontStyleString)
                {
                    case "Normal":
                        fontStyle = System.Windows.FontStyles.Normal;
                        break;
                    case "Oblique":
                        fontStyle = System.Windows.FontStyles.Oblique;
                        break;
                    case "Italic":
                        fontStyle = System.Windows.FontStyles.Italic;
                        break;
                }
                fontControl.FontStyle = fontStyle;
                fontControl.FontSize = FontSize;
            }
            ((UserControl)valueControl).Height = Height;
            ((UserControl)valueControl).Width = Width;
            valueControl.Data = StringData;
            return valueControl;
        }

        /// <summary>
        /// Replaces only the saved plug-in string data.
        /// </summary>
        internal void Setting(string data)
        {
            StringData = data;
        }
    }
}
