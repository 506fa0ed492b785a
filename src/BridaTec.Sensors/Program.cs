/*
 * Starts the hardware service on the machine's sensors and runs it until Ctrl+C.
 */
using BridaTec.Core;
using BridaTec.Sensors;

// The hardware service: dotnet run --project src/BridaTec.Sensors [Basic|Gaming|Minimal]
var profile = args.Length > 0 ? Enum.Parse<MonitoringProfile>(args[0], ignoreCase: true) : MonitoringProfile.Basic;

using var cancellation = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    // Setting Cancel keeps the process alive, so the token can stop the service and the provider
    // is disposed on the way out.
    e.Cancel = true;
    cancellation.Cancel();
};

using var provider = new LibreHardwareMonitorProvider();
provider.Open();
Console.WriteLine($"BridaTec hardware service on pipe {HardwareServiceProtocol.PipeName}, profile {profile}. Ctrl+C stops it.");
try
{
    await new HardwareService(new SensorMonitor(provider)).RunAsync(profile, cancellation.Token);
}
catch (OperationCanceledException)
{
}
