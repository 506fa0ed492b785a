using System.Text.Json.Serialization;

namespace BridaTec.Core;

/// <summary>
/// AOT-safe JSON serializer context for SensorSnapshot.
/// </summary>
[JsonSerializable(typeof(SensorSnapshot))]
public sealed partial class HardwareJsonContext : JsonSerializerContext
{
    // Empty partial — source generator produces GetTypeInfo, properties, and constructor.
}
