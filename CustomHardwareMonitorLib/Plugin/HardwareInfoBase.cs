using System.Xml.Serialization;
using OpenHardwareMonitor.Hardware;
using System.Collections.Generic;

namespace CustomHardwareMonitorLib.Plugin
{
    /// <summary>
    /// Subclasses decide which hardware and sensor a control reads by implementing Set.
    /// </summary>
    public abstract class HardwareInfoBase
    {

        /// <summary>
        /// ハードウェアをスタックで保存する
        /// </summary>
        [XmlIgnore]
        private Stack<IHardware> Line = new Stack<IHardware>();

        /// <summary>
        /// Parameterless constructor lets XmlSerializer create subclasses; no sensor is chosen
        /// until Set is called.
        /// </summary>
        public HardwareInfoBase() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="hardware">目標のハードウェア</param>
        /// <param name="sensor">目標のセンサー</param>
        public HardwareInfoBase(IHardware hardware, ISensor sensor) { Set(hardware, sensor); }

        /// <summary>
        /// HardwareMonitorからどの情報を引き出すかを指定
        /// </summary>
        /// <param name="hardware"></param>
        /// <param name="sensor"></param>
        public abstract void Set(IHardware hardware, ISensor sensor);
        
    }
}
