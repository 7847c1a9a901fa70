/*
 * Identifies one sensor in a form that can be saved and found again. HardwereData records the path
 * from the top of Computer.Hardware down to the chosen hardware, where each step is a hardware
 * type plus a position among siblings of that type. The sensor is kept as its type plus its name
 * or index. The live IHardware and ISensor are cached in fields that are not serialized and are
 * resolved lazily against MainWindow.computer on first read. Set builds the path from live objects
 * and GetHard walks it back; both count Ati and Nvidia GPUs as one type.
 */
using CustomHardwareMonitorLib.Plugin;
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace CustomHardwareMonitor
{
    [Serializable]
    public class HardwareInfo : HardwareInfoBase
    {
        [NonSerialized]
        [XmlIgnore]
        public Computer Computer;
        /// <summary>
        /// Root of the path. The root node carries no data, and its Child is the top-level
        /// hardware.
        /// </summary>
        public HardwereData HardwereData;
        /// <summary>
        /// Position among the hardware's sensors of SensorType, used only while SensorName is
        /// unknown.
        /// </summary>
        public int SensorsNumber;
        public SensorType SensorType;
        public string SensorName;

        [NonSerialized]
        [XmlIgnore]
        private IHardware _Hardware;
        [NonSerialized]
        [XmlIgnore]
        private ISensor _Sensor;
        [NonSerialized]
        [XmlIgnore]
        private Stack<IHardware> Line = new Stack<IHardware>();

        /// <summary>
        /// Parameterless form needed by XML serialization; the path and sensor fields are filled in
        /// afterwards.
        /// </summary>
        public HardwareInfo()
        {
            Computer = MainWindow.computer;
        }

        public HardwareInfo(IHardware hardware, ISensor sensor)
        {
            Computer = MainWindow.computer;
            Set(hardware, sensor);
        }
        [XmlIgnore]
        public IHardware Hardware
        {
            get
            {
                // The hardware is cached once a lookup succeeds.
                if (_Hardware != null)
                {
                    return _Hardware;
                }
                Computer = MainWindow.computer;
                // The root HardwereData node is empty, so the search starts from its Child; with no
                // Child no hardware was chosen. A failed lookup is not cached and is retried on each
                // access.
                _Hardware = HardwereData.Child == null ? null : GetHard(Computer.Hardware, HardwereData.Child);
                return _Hardware;
            }
        }

        [XmlIgnore]
        public ISensor Sensor
        {
            // With no SensorName this takes the SensorsNumber-th sensor of SensorType and
            // remembers its name. Example: SensorsNumber 1 with sensors Temperature A, Load B,
            // Temperature C gives C. With a name, both name and type have to match. It returns
            // null when the hardware or sensor is not found, and a hit is cached.
            get
            {

                if (_Sensor != null)
                {
                    return _Sensor;
                }

                int i = 0;
                if (Hardware != null)
                {
                    if (SensorName == null)
                    {
                        foreach (var item in Hardware.Sensors)
                        {
                            if (item.SensorType == SensorType)
                            {
                                if (i == SensorsNumber)
                                {
                                    SensorName = item.Name;
                                    _Sensor = item;
                                    return item;
                                }
                                i++;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in Hardware.Sensors)
                        {
                            if (item.Name == SensorName && item.SensorType == SensorType)
                            {
                                _Sensor = item;
                                return item;
                            }
                        }
                        return null;
                    }
                }
                return null;
            }
            // Rebuilds the path from the current Hardware, then stores the new sensor and its
            // type.
            set
            {
                Set(Hardware, value);
                SensorType = value.SensorType;
                _Sensor = value;
            }
        }

        /// <summary>
        /// Handles one path step per level. It counts hardware of the step's type, with GPUs
        /// grouped, until the count equals HardwereTypeNumber, then descends into SubHardware for
        /// the next step or returns the hardware at the last step. Example: [Cpu, GpuNvidia,
        /// GpuAti] with a GpuAti step at number 1 counts the Nvidia GPU as 0 and returns the Ati
        /// one. The result is null if a level has too few matches.
        /// </summary>
        private IHardware GetHard(IHardware[] hardwares, HardwereData hardwereData)
        {
            int number = 0;

            for (int j = 0; j < hardwares.Length; j++)
            {
                if (hardwares[j].HardwareType == hardwereData.HardwareType || ((hardwereData.HardwareType != null) && (hardwereData.HardwareType == HardwareType.GpuAti || hardwereData.HardwareType == HardwareType.GpuNvidia) && (hardwares[j].HardwareType == HardwareType.GpuNvidia || hardwares[j].HardwareType == HardwareType.GpuAti)))
                {
                    if (number == hardwereData.HardwereTypeNumber)
                    {
                        if (hardwereData.Child != null)
                        {
                            return GetHard(hardwares[j].SubHardware, hardwereData.Child);
                        }
                        return hardwares[j];
                    }
                    number++;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the live objects, then rebuilds HardwereData from scratch. A null sensor keeps
        /// the previous sensor fields. A null hardware leaves the path empty, so Hardware resolves
        /// to null.
        /// </summary>
        public override void Set(IHardware hardware, ISensor sensor)
        {
            _Hardware = hardware;
            if (sensor != null)
            {
                this.SensorType = sensor.SensorType;
                _Sensor = sensor;
                SensorName = sensor.Name;
            }
            HardwereData = new HardwereData();
            HardwereData current = HardwereData;
            if (hardware == null)
            {
                return;
            }
            // The hardware is pushed before its parents, which leaves the top-level ancestor on
            // top, so the pops below run from the top of the tree down.
            PushWithParents(hardware);

            IHardware[] nowhardware = this.Computer.Hardware;
            while (this.Line.Count != 0)
            {
                // number counts earlier siblings of the same type, with GPUs grouped, and becomes
                // the step's HardwereTypeNumber.
                int number = 0;
                IHardware pathHardware = this.Line.Pop();
                for (int i = 0; i < nowhardware.Length; i++)
                {
                    if (nowhardware[i].HardwareType == pathHardware.HardwareType || ((pathHardware.HardwareType == HardwareType.GpuAti || pathHardware.HardwareType == HardwareType.GpuNvidia) && (nowhardware[i].HardwareType == HardwareType.GpuNvidia || nowhardware[i].HardwareType == HardwareType.GpuAti)))
                    {
                        if (nowhardware[i] == pathHardware)
                        {
                            HardwereData nextdata = new HardwereData()
                            {
                                HardwereTypeNumber = number,
                                HardwareType = pathHardware.HardwareType,
                                Name = pathHardware.Name
                            };
                            current.Child = nextdata;
                            // The next popped hardware is looked up among this one's SubHardware.
                            nowhardware = pathHardware.SubHardware;
                            current = nextdata;
                        }
                        else
                        {
                            number++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursion ends at the hardware whose Parent is null.
        /// </summary>
        private void PushWithParents(IHardware hardware)
        {
            this.Line.Push(hardware);
            if (hardware.Parent != null)
            {
                PushWithParents(hardware.Parent);
            }
        }
    }

    /// <summary>
    /// One step of the hardware path. On the empty root node HardwareType stays null and
    /// HardwereTypeNumber stays -1.
    /// </summary>
    public class HardwereData
    {
        public HardwereData Child;
        public HardwareType? HardwareType;
        public string Name;
        public int HardwereTypeNumber = -1;
    }
}
