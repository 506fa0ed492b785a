/*
 * Streams sensor snapshots at a fixed interval from a provider, opening it first and taking one
 * unreported capture before the timer starts.
 */
using System.Threading;
using BridaTec.Core;

namespace BridaTec.Sensors;

public sealed class SensorMonitor
{
    private LibreHardwareMonitorProvider provider;

    public SensorMonitor(LibreHardwareMonitorProvider provider)
    {
        this.provider = provider;
    }

    // await foreach (var snapshot in monitor.WatchAsync(options)) { ... }
    public async IAsyncEnumerable<SensorSnapshot> WatchAsync(
        MonitoringProfileOptions options,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        provider.Open();

        // The result is discarded; this fills the provider's metadata caches and sets its
        // slow-hardware deadline before the first yielded snapshot.
        provider.Capture();

        using var timer = new PeriodicTimer(options.SensorInterval);

        // Cancellation throws from the wait instead of ending the loop quietly.
        while (await timer.WaitForNextTickAsync(cancellationToken))
        {
            yield return provider.Capture();
        }
    }
}
