/*
 * Marks a control class with a display name and, optionally, the type of its settings and a
 * version string that defaults to "1.3.0". Only one may be applied per class.
 */
using System;

namespace CustomHardwareMonitorLib.Plugin
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ControlAttribute : Attribute
    {
        string _Name;

        string _Version;

        Type _SettingType;

        /// <summary>
        /// With this constructor, the version and the setting type stay null.
        /// </summary>
        public ControlAttribute(string displayName)
        {
            _Name = displayName;
        }
        public ControlAttribute(string displayName, Type settingType, string customHardwareMonitorVersion = "1.3.0")
        {
            _Name = displayName;
            _Version = customHardwareMonitorVersion;
            _SettingType = settingType;
        }

        public string DisplayName { get { return _Name; } }

        /// <summary>
        /// This is the only settable property, so an attribute usage can also set it as a named
        /// argument.
        /// </summary>
        public string CustomHardwareMonitorVersion
        {
            get { return _Version; }
            set { _Version = value; }
        }

        /// <summary>
        /// ControlのSettingTypeを取得
        /// </summary>
        public Type SettingType { get { return _SettingType; } }

    }
}
