/*
 * Defines the shared vocabulary for hardware monitoring: profiles that map to polling intervals,
 * the named-pipe name and text commands, and the records that carry sensor readings with a capture
 * time and memory figures.
 */
using System.Text.Json.Serialization;

namespace BridaTec.Core;

public enum MonitoringProfile
{
    Basic = 0,
    Gaming = 1,
    Minimal = 2
}

public sealed record MonitoringProfileOptions(MonitoringProfile Profile, TimeSpan SensorInterval, TimeSpan GraphInterval)
{
    /// <summary>
    /// Any value other than Gaming or Minimal, including Basic and undefined casts, falls to the
    /// default of 1 s sensors and 2 s graph; Minimal gives 3 s and 5 s.
    /// </summary>
    public static MonitoringProfileOptions For(MonitoringProfile profile)
    {
        return profile switch
        {
            MonitoringProfile.Gaming => new MonitoringProfileOptions(profile, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500)),
            MonitoringProfile.Minimal => new MonitoringProfileOptions(profile, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5)),
            _ => new MonitoringProfileOptions(profile, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2))
        };
    }
}

public static class HardwareServiceProtocol
{
    public const string PipeName = "BridaTec.HardwareService";
    public const int ProtocolVersion = 1;
    public const string GetSnapshotCommand = "GET_SNAPSHOT";
    public const string PingCommand = "PING";
    public const string PongResponse = "PONG";
    public const string NoSnapshotResponse = "NO_SNAPSHOT";
}

public sealed record SensorReading(
    string HardwareType,
    string HardwareName,
    string SensorType,
    string Name,
    float Value);

/// <summary>
/// Memory values are counts in bytes.
/// </summary>
public sealed record SensorSnapshot(
    DateTimeOffset CapturedAt,
    IReadOnlyList<SensorReading> Readings,
    long WorkingSetBytes,
    long PrivateMemoryBytes);
