// Stand-in for the Open Hardware Monitor library (namespaces OpenHardwareMonitor and
// OpenHardwareMonitor.Hardware), which no registry serves. It holds only the members that
// DranoRex's CHardwareInfo calls and reads Linux's sensors: the hwmon chips under
// sys/class/hwmon and the CPU load from proc/stat, both under the folder named by the
// environment variable SENSORS_ROOT, or under / when it is not set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OpenHardwareMonitor.Hardware;

namespace OpenHardwareMonitor
{
    public class PersistentSettings
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        // Reads the key/value pairs ("add" elements) of a settings file, when there is one.
        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
                return;
            foreach (XElement add in XDocument.Load(fileName).Descendants("add"))
                settings[(string)add.Attribute("key") ?? ""] = (string)add.Attribute("value");
        }
    }
}

namespace OpenHardwareMonitor.Hardware
{
    public enum SensorType { Load, Temperature, Fan }

    public class Identifier
    {
        private readonly string path;

        public Identifier(params string[] parts)
        {
            path = "/" + string.Join("/", parts);
        }

        public override string ToString()
        {
            return path;
        }
    }

    public interface IParameter { }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        int Index { get; }
        string Name { get; }
        float? Value { get; }
        Identifier Identifier { get; }
    }

    internal class Sensor : ISensor
    {
        private readonly Func<float?> read;

        public Sensor(SensorType type, int index, string name, Identifier identifier, Func<float?> read)
        {
            SensorType = type;
            Index = index;
            Name = name;
            Identifier = identifier;
            this.read = read;
        }

        public SensorType SensorType { get; }
        public int Index { get; }
        public string Name { get; }
        public Identifier Identifier { get; }
        public float? Value { get; private set; }

        public void Update()
        {
            Value = read();
        }
    }

    internal class Hardware : IHardware
    {
        private readonly List<Sensor> sensors;

        public Hardware(List<Sensor> sensors, IHardware[] subHardware)
        {
            this.sensors = sensors;
            SubHardware = subHardware;
        }

        public IHardware[] SubHardware { get; }
        public ISensor[] Sensors { get { return sensors.ToArray(); } }

        public void Update()
        {
            foreach (Sensor sensor in sensors)
                sensor.Update();
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }
    }

    public class Computer : IComputer
    {
        private static readonly string[] CpuChips = { "coretemp", "k10temp", "k8temp", "zenpower", "cpu_thermal" };
        private static readonly string[] DiskChips = { "drivetemp", "nvme" };

        public Computer(PersistentSettings settings) { }

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }
        public bool HDDEnabled { get; set; }
        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        // Builds the hardware list: the mainboard (its sub-hardware: every hwmon chip that is
        // neither CPU nor disk), then the CPU, then one entry per disk chip.
        public void Open()
        {
            string root = Environment.GetEnvironmentVariable("SENSORS_ROOT") ?? "/";
            string hwmon = Path.Combine(root, "sys/class/hwmon");
            var boardChips = new List<IHardware>();
            var disks = new List<IHardware>();
            var cpuLoad = new CpuLoad(Path.Combine(root, "proc/stat"));
            var cpu = new List<Sensor> { new Sensor(SensorType.Load, 0, "CPU Total", new Identifier("cpu", "load", "0"), cpuLoad.Read) };

            string[] chips = Directory.Exists(hwmon) ? Directory.GetDirectories(hwmon) : new string[0];
            Array.Sort(chips, StringComparer.Ordinal);
            foreach (string chip in chips)
            {
                string nameFile = Path.Combine(chip, "name");
                string name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : "";
                List<Sensor> temperatures = ChipSensors(chip, "temp", SensorType.Temperature, 0.001f);
                if (CpuChips.Contains(name))
                    cpu.AddRange(temperatures);
                else if (DiskChips.Contains(name))
                    disks.Add(new Hardware(temperatures, new IHardware[0]));
                else
                    boardChips.Add(new Hardware(temperatures.Concat(ChipSensors(chip, "fan", SensorType.Fan, 1f)).ToList(), new IHardware[0]));
            }

            var hardware = new List<IHardware>();
            if (MainboardEnabled)
                hardware.Add(new Hardware(new List<Sensor>(), boardChips.ToArray()));
            if (CPUEnabled)
                hardware.Add(new Hardware(cpu, new IHardware[0]));
            if (HDDEnabled)
                hardware.AddRange(disks);
            Hardware = hardware.ToArray();
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
                hardware.Accept(visitor);
        }

        // One sensor per file such as temp2_input or fan1_input, named "Temperature #2" or
        // "Fan #1"; temperatures are kept by hwmon in thousandths of a degree.
        private static List<Sensor> ChipSensors(string chip, string prefix, SensorType type, float scale)
        {
            var sensors = new List<Sensor>();
            foreach (string file in Directory.GetFiles(chip, prefix + "*_input").OrderBy(f => f, StringComparer.Ordinal))
            {
                string number = Path.GetFileName(file).Substring(prefix.Length).Replace("_input", "");
                int n;
                if (!int.TryParse(number, out n))
                    continue;
                sensors.Add(new Sensor(type, n - 1, type + " #" + n,
                    new Identifier(Path.GetFileName(chip), type.ToString().ToLowerInvariant(), (n - 1).ToString()),
                    () => ReadNumber(file) * scale));
            }
            return sensors;
        }

        private static float? ReadNumber(string file)
        {
            float value;
            try
            {
                if (float.TryParse(File.ReadAllText(file).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return value;
            }
            catch (IOException) { }
            return null;
        }

        // The CPU load over the time since the previous reading (since boot at the first one),
        // from the first line of proc/stat: cpu user nice system idle iowait irq softirq steal.
        private class CpuLoad
        {
            private readonly string stat;
            private long lastTotal, lastIdle;
            private float? load;

            public CpuLoad(string stat)
            {
                this.stat = stat;
            }

            public float? Read()
            {
                long[] ticks = File.ReadLines(stat).First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Skip(1).Take(8).Select(long.Parse).ToArray();
                long total = ticks.Sum(), idle = ticks[3] + ticks[4];
                if (total > lastTotal)
                    load = 100f * ((total - lastTotal) - (idle - lastIdle)) / (total - lastTotal);
                lastTotal = total;
                lastIdle = idle;
                return load;
            }
        }
    }
}
