/*
 * Maps each OpenHardwareMonitor SensorType to the unit text shown after its value. A SensorType
 * absent from the table has no entry, so indexing Units with it throws KeyNotFoundException.
 */
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;

namespace CustomHardwareMonitor
{
    /// <summary>
    /// センサーの種類ごとの単位
    /// </summary>
    internal static class UnitClass
    {
        /// <summary>
        /// Factor maps to an empty string, so it shows no unit. Data uses GB and SmallData uses MB.
        /// </summary>
        internal static readonly Dictionary<SensorType, string> Units = new Dictionary<SensorType, string>
        {
            { SensorType.Voltage, "V" },
            { SensorType.Clock, "MHz" },
            { SensorType.Temperature, "°C" },
            { SensorType.Load, "%" },
            { SensorType.Fan, "RPM" },
            { SensorType.Flow, "L/h" },
            { SensorType.Control, "%" },
            { SensorType.Level, "%" },
            { SensorType.Factor, "" },
            { SensorType.Power, "W" },
            { SensorType.Data, "GB" },
            { SensorType.SmallData, "MB" },
        };
    }
}
