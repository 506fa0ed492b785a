/*
 * Reads every hardware sensor that LibreHardwareMonitor exposes into a flat list of readings, plus
 * this process's own memory use. Open must be called once before Capture, and Dispose ends use for
 * good. Each Capture walks the hardware tree recursively, refreshing fast hardware every time and
 * the rest at most every five seconds. Names and types per hardware and sensor object are cached
 * on first sight and reused.
 */
using System.Diagnostics;
using LibreHardwareMonitor.Hardware;
using BridaTec.Core;

namespace BridaTec.Sensors;

public sealed class LibreHardwareMonitorProvider : IDisposable
{
    /// <summary>
    /// Five seconds expressed in Stopwatch ticks, e.g. a Frequency of 10,000,000 gives 50,000,000
    /// ticks.
    /// </summary>
    private static readonly long SlowHardwareIntervalTicks =
        (long)(Stopwatch.Frequency * 5.0);

    private readonly Computer _computer = new()
    {
        IsCpuEnabled = true,
        IsGpuEnabled = true,
        IsMemoryEnabled = true,
        IsMotherboardEnabled = true,
        IsControllerEnabled = true,
        IsNetworkEnabled = true,
        IsStorageEnabled = true,
        IsBatteryEnabled = true,
        IsPsuEnabled = true
    };
    private readonly Process _process = Process.GetCurrentProcess();
    /// <summary>
    /// Keyed by object identity so each hardware or sensor instance gets one cache entry; entries
    /// are never removed.
    /// </summary>
    private readonly Dictionary<IHardware, HardwareMetadata> _hardwareMetadata =
        new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<ISensor, SensorMetadata> _sensorMetadata =
        new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Grows to the largest reading count seen so later lists rarely resize; it never shrinks.
    /// </summary>
    private int _readingCapacity = 256;

    private bool _opened;
    private bool _disposed;
    /// <summary>
    /// Starts at zero, so the first Capture always updates all hardware.
    /// </summary>
    private long _nextSlowHardwareUpdate;

    public void Open()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_opened) return;
        _computer.Open();
        _opened = true;
    }

    public SensorSnapshot Capture()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (!_opened)
            throw new InvalidOperationException("The sensor provider must be opened before capture.");

        var timestamp = Stopwatch.GetTimestamp();
        // E.g. deadline 100 and timestamp 120 refreshes slow hardware and moves the deadline to
        // 120 plus five seconds of ticks.
        var updateSlowHardware = timestamp >= _nextSlowHardwareUpdate;
        if (updateSlowHardware)
            _nextSlowHardwareUpdate = timestamp + SlowHardwareIntervalTicks;

        var readings = new List<SensorReading>(_readingCapacity);
        foreach (var hardware in _computer.Hardware)
            CaptureHardware(hardware, readings, updateSlowHardware);
        _readingCapacity = Math.Max(_readingCapacity, readings.Count);

        // Process caches its memory figures until refreshed, so this keeps the snapshot values
        // current.
        _process.Refresh();

        return new SensorSnapshot(
            DateTimeOffset.Now,
            readings,
            _process.WorkingSet64,
            _process.PrivateMemorySize64);
    }

    private void CaptureHardware(
        IHardware hardware,
        List<SensorReading> readings,
        bool updateSlowHardware)
    {
        var hardwareMetadata = GetHardwareMetadata(hardware);
        // Slow hardware outside its window is not updated, so its sensors report the values from
        // its last update.
        if (hardwareMetadata.UpdateEveryCapture || updateSlowHardware)
            hardware.Update();

        foreach (var sensor in hardware.Sensors)
        {
            // Skips sensors with no value, NaN or infinity.
            if (sensor.Value is not { } value || !float.IsFinite(value))
                continue;

            var sensorMetadata = GetSensorMetadata(sensor, hardwareMetadata);
            readings.Add(new SensorReading(
                sensorMetadata.HardwareType,
                sensorMetadata.HardwareName,
                sensorMetadata.SensorType,
                sensorMetadata.SensorName,
                value));
        }

        // Sub-hardware shares the same slow-update decision as its parent for this capture.
        foreach (var subHardware in hardware.SubHardware)
            CaptureHardware(subHardware, readings, updateSlowHardware);
    }

    private HardwareMetadata GetHardwareMetadata(IHardware hardware)
    {
        if (_hardwareMetadata.TryGetValue(hardware, out var metadata))
            return metadata;

        var hardwareType = hardware.HardwareType.ToString();
        metadata = new HardwareMetadata(
            hardwareType,
            hardware.Name,
            IsFastHardware(hardwareType));
        _hardwareMetadata.Add(hardware, metadata);
        return metadata;
    }

    private SensorMetadata GetSensorMetadata(
        ISensor sensor,
        HardwareMetadata hardwareMetadata)
    {
        if (_sensorMetadata.TryGetValue(sensor, out var metadata))
            return metadata;

        metadata = new SensorMetadata(
            hardwareMetadata.HardwareType,
            hardwareMetadata.HardwareName,
            sensor.SensorType.ToString(),
            sensor.Name);
        _sensorMetadata.Add(sensor, metadata);
        return metadata;
    }

    /// <summary>
    /// Compares the HardwareType enum's name as text, so only these exact names count as fast.
    /// </summary>
    private static bool IsFastHardware(string hardwareType) =>
        hardwareType is "Cpu" or "GpuNvidia" or "GpuAmd" or "GpuIntel" or
            "Memory" or "Network";

    public void Dispose()
    {
        if (_disposed) return;
        // Close is called only when Open ran, since a never-opened Computer has nothing to close.
        if (_opened) _computer.Close();
        _process.Dispose();
        _opened = false;
        _disposed = true;
    }

    private sealed record HardwareMetadata(
        string HardwareType,
        string HardwareName,
        bool UpdateEveryCapture);

    private sealed record SensorMetadata(
        string HardwareType,
        string HardwareName,
        string SensorType,
        string SensorName);
}
