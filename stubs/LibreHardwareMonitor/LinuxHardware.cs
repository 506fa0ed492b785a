// Stand-in for LibreHardwareMonitorLib's hardware: reads /proc/stat, /proc/meminfo and /proc/net/dev.
using System.Diagnostics;
using System.Globalization;

namespace LibreHardwareMonitor.Hardware;

/// <summary>
/// Holds only a type, a name and a settable value. The library's sensors also carry an identifier
/// and track minimum and maximum values, which nothing here keeps.
/// </summary>
internal sealed class Sensor(SensorType sensorType, string name) : ISensor
{
    public SensorType SensorType { get; } = sensorType;
    public string Name { get; } = name;
    public float? Value { get; set; }
}

internal abstract class LinuxHardware(HardwareType hardwareType, string name, params Sensor[] sensors) : IHardware
{
    public HardwareType HardwareType { get; } = hardwareType;
    public string Name { get; } = name;
    public ISensor[] Sensors { get; } = sensors;
    public IHardware[] SubHardware { get; } = [];
    public abstract void Update();

    // The whole numbers of a line, leaving out its labels and units.
    protected static long[] Numbers(string line) =>
        line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(part => char.IsAsciiDigit(part[0]))
            .Select(part => long.Parse(part, CultureInfo.InvariantCulture)).ToArray();
}

internal sealed class CpuHardware() : LinuxHardware(HardwareType.Cpu, ModelName(), new Sensor(SensorType.Load, "CPU Total"))
{
    private long _previousTotal;
    private long _previousIdle;

    public override void Update()
    {
        // cpu user nice system idle iowait irq softirq steal ...
        var times = Numbers(File.ReadLines("/proc/stat").First());
        long total = times.Take(8).Sum(), idle = times[3] + times[4];
        long totalDelta = total - _previousTotal, idleDelta = idle - _previousIdle;
        if (totalDelta > 0)
            ((Sensor)Sensors[0]).Value = 100f * (totalDelta - idleDelta) / totalDelta;
        (_previousTotal, _previousIdle) = (total, idle);
    }

    private static string ModelName() =>
        File.ReadLines("/proc/cpuinfo").FirstOrDefault(line => line.StartsWith("model name"))?.Split(':', 2)[1].Trim() ?? "CPU";
}

internal sealed class MemoryHardware() : LinuxHardware(HardwareType.Memory, "Total Memory",
    new Sensor(SensorType.Load, "Memory"), new Sensor(SensorType.Data, "Memory Used"), new Sensor(SensorType.Data, "Memory Available"))
{
    public override void Update()
    {
        var kilobytes = File.ReadLines("/proc/meminfo").Select(line => line.Split(':', 2))
            .ToDictionary(parts => parts[0], parts => Numbers(parts[1])[0]);
        float total = kilobytes["MemTotal"], available = kilobytes["MemAvailable"];
        ((Sensor)Sensors[0]).Value = 100f * (total - available) / total;
        ((Sensor)Sensors[1]).Value = (total - available) / (1024f * 1024f);
        ((Sensor)Sensors[2]).Value = available / (1024f * 1024f);
    }
}

internal sealed class NetworkHardware(string name) : LinuxHardware(HardwareType.Network, name,
    new Sensor(SensorType.Throughput, "Download Speed"), new Sensor(SensorType.Throughput, "Upload Speed"),
    new Sensor(SensorType.Data, "Data Downloaded"), new Sensor(SensorType.Data, "Data Uploaded"))
{
    private long _previousReceived = -1;
    private long _previousSent;
    private long _previousTimestamp;

    public static IEnumerable<string> InterfaceNames() =>
        ReadInterfaces().Select(entry => entry.Name).Where(name => name != "lo");

    public override void Update()
    {
        var timestamp = Stopwatch.GetTimestamp();
        var (_, received, sent) = ReadInterfaces().FirstOrDefault(entry => entry.Name == Name);
        if (_previousReceived >= 0)
        {
            var seconds = (float)Stopwatch.GetElapsedTime(_previousTimestamp, timestamp).TotalSeconds;
            ((Sensor)Sensors[0]).Value = Math.Max(0, received - _previousReceived) / seconds;
            ((Sensor)Sensors[1]).Value = Math.Max(0, sent - _previousSent) / seconds;
        }
        ((Sensor)Sensors[2]).Value = received / (1024f * 1024f * 1024f);
        ((Sensor)Sensors[3]).Value = sent / (1024f * 1024f * 1024f);
        (_previousReceived, _previousSent, _previousTimestamp) = (received, sent, timestamp);
    }

    // "  eth0: rx_bytes rx_packets ... (8 receive columns) tx_bytes ..."
    private static IEnumerable<(string Name, long Received, long Sent)> ReadInterfaces() =>
        File.ReadLines("/proc/net/dev").Skip(2).Select(line => line.Split(':', 2))
            .Select(parts => (parts[0].Trim(), Numbers(parts[1])))
            .Select(entry => (entry.Item1, entry.Item2[0], entry.Item2[8]));
}
