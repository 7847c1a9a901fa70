// Stand-in for OpenHardwareMonitorLib (namespace OpenHardwareMonitor.Hardware), which no package
// registry serves. It holds only the members this program calls and reports this machine's own
// readings from Linux's /proc: a CPU hardware with the Load sensor "CPU Total" (/proc/stat) and a
// RAM hardware with a Load sensor (/proc/meminfo). Where /proc is missing the sensors have no
// value. On Windows the real OpenHardwareMonitorLib.dll takes this file's place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD
    }

    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,
        SmallData
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IParameter
    {
    }

    public interface IComputer
    {
        IHardware[] Hardware { get; }
        void Accept(IVisitor visitor);
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        IHardware Parent { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public class Computer : IComputer
    {
        private IHardware[] hardware = new IHardware[0];

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }
        public bool HDDEnabled { get; set; }

        public IHardware[] Hardware { get { return hardware; } }

        /// <summary>
        /// Builds the hardware of the enabled groups. This stand-in knows only the CPU and RAM
        /// groups; the others have nothing to report here.
        /// </summary>
        public void Open()
        {
            List<IHardware> list = new List<IHardware>();
            if (CPUEnabled)
            {
                list.Add(new Cpu());
            }
            if (RAMEnabled)
            {
                list.Add(new Ram());
            }
            hardware = list.ToArray();
        }

        public void Close()
        {
            hardware = new IHardware[0];
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware item in hardware)
            {
                item.Accept(visitor);
            }
        }
    }

    internal class Sensor : ISensor
    {
        internal Sensor(string name, SensorType sensorType)
        {
            Name = name;
            SensorType = sensorType;
        }

        public string Name { get; private set; }
        public SensorType SensorType { get; private set; }
        public float? Value { get; internal set; }
    }

    internal abstract class ProcHardware : IHardware
    {
        protected readonly Sensor load;

        protected ProcHardware(string name, HardwareType hardwareType, string loadName)
        {
            Name = name;
            HardwareType = hardwareType;
            load = new Sensor(loadName, SensorType.Load);
        }

        public string Name { get; private set; }
        public HardwareType HardwareType { get; private set; }
        public IHardware Parent { get { return null; } }
        public IHardware[] SubHardware { get { return new IHardware[0]; } }
        public ISensor[] Sensors { get { return new ISensor[] { load }; } }

        public abstract void Update();

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }

        protected static string[] ReadLines(string path)
        {
            try
            {
                return File.ReadAllLines(path);
            }
            catch (IOException)
            {
                return new string[0];
            }
            catch (UnauthorizedAccessException)
            {
                return new string[0];
            }
        }
    }

    /// <summary>
    /// "CPU Total" is the busy share of the jiffies counted in /proc/stat since the last update.
    /// </summary>
    internal class Cpu : ProcHardware
    {
        private ulong lastIdle, lastTotal;

        internal Cpu() : base(ModelName(), HardwareType.CPU, "CPU Total")
        {
            ReadStat(out lastIdle, out lastTotal);
        }

        private static string ModelName()
        {
            string line = ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
            return line == null ? "CPU" : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        private static bool ReadStat(out ulong idle, out ulong total)
        {
            idle = total = 0;
            string line = ReadLines("/proc/stat").FirstOrDefault(l => l.StartsWith("cpu "));
            if (line == null)
            {
                return false;
            }
            ulong[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(ulong.Parse).ToArray();
            // user nice system idle iowait ...: idle and iowait are the idle time.
            idle = fields[3] + (fields.Length > 4 ? fields[4] : 0);
            foreach (ulong field in fields)
            {
                total += field;
            }
            return true;
        }

        public override void Update()
        {
            ulong idle, total;
            if (!ReadStat(out idle, out total))
            {
                load.Value = null;
                return;
            }
            if (total > lastTotal)
            {
                load.Value = (float)(100.0 * (1.0 - (double)(idle - lastIdle) / (total - lastTotal)));
            }
            lastIdle = idle;
            lastTotal = total;
        }
    }

    /// <summary>
    /// The RAM load is the share of MemTotal that is not MemAvailable.
    /// </summary>
    internal class Ram : ProcHardware
    {
        /// <summary>
        /// This RAM hardware is named "Memory" and has only the Load sensor. In the real library,
        /// the RAM hardware is named "Generic Memory" and also has the Data sensors "Used Memory"
        /// and "Available Memory".
        /// </summary>
        internal Ram() : base("Memory", HardwareType.RAM, "Memory")
        {
        }

        public override void Update()
        {
            Dictionary<string, double> info = new Dictionary<string, double>();
            foreach (string line in ReadLines("/proc/meminfo"))
            {
                string[] parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double kb;
                if (parts.Length >= 2 && double.TryParse(parts[1], out kb))
                {
                    info[parts[0]] = kb;
                }
            }
            double memTotal, available;
            if (info.TryGetValue("MemTotal", out memTotal) && memTotal > 0 && info.TryGetValue("MemAvailable", out available))
            {
                load.Value = (float)(100.0 * (memTotal - available) / memTotal);
            }
            else
            {
                load.Value = null;
            }
        }
    }
}
