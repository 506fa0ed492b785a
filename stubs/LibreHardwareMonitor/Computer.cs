// Stand-in for LibreHardwareMonitorLib (not served by the package registry here): only the members that
// BridaTec.Sensors calls, reading this machine's real values from /proc on each Update.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType { Cpu, Memory, Network }

public enum SensorType { Load, Data, Throughput }

public interface ISensor
{
    SensorType SensorType { get; }
    string Name { get; }
    float? Value { get; }
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    string Name { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
}

public class Computer
{
    private readonly List<IHardware> _hardware = new();

    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }
    public bool IsPsuEnabled { get; set; }

    // GPU, motherboard, controller, storage, battery and PSU sensors are not read here: they give none.
    public IList<IHardware> Hardware => _hardware;

    public void Open()
    {
        _hardware.Clear();
        if (IsCpuEnabled) _hardware.Add(new CpuHardware());
        if (IsMemoryEnabled) _hardware.Add(new MemoryHardware());
        if (IsNetworkEnabled)
            foreach (var name in NetworkHardware.InterfaceNames())
                _hardware.Add(new NetworkHardware(name));
    }

    public void Close() => _hardware.Clear();
}
