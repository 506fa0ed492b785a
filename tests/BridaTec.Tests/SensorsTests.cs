/*
 * xUnit tests for the sensor stack. They check each profile's intervals, the provider's open and
 * dispose lifecycle, the monitor's cancellation, and the named-pipe service through the app's
 * HardwareServiceClient. The service tests cover ping and snapshot replies, several clients at
 * once, a dropped late reply, failure surfacing and reconnection. Every service test uses the same
 * fixed pipe name, and xUnit runs the tests of one class one at a time.
 */
using System.IO.Pipes;
using BridaTec.App;
using BridaTec.Core;
using BridaTec.Sensors;

namespace BridaTec.Tests;

public class SensorsTests
{
    [Fact]
    public void EachProfileHasItsIntervals()
    {
        Assert.Equal(
            new MonitoringProfileOptions(MonitoringProfile.Basic, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)),
            MonitoringProfileOptions.For(MonitoringProfile.Basic));
        Assert.Equal(
            new MonitoringProfileOptions(MonitoringProfile.Gaming, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500)),
            MonitoringProfileOptions.For(MonitoringProfile.Gaming));
        Assert.Equal(
            new MonitoringProfileOptions(MonitoringProfile.Minimal, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5)),
            MonitoringProfileOptions.For(MonitoringProfile.Minimal));
    }

    [Fact]
    public void ProviderCapturesOnlyWhileOpen()
    {
        var provider = new LibreHardwareMonitorProvider();
        // Before Open, capturing throws InvalidOperationException. After Dispose it throws
        // ObjectDisposedException, so the two states stay distinguishable.
        Assert.Throws<InvalidOperationException>(() => provider.Capture());

        provider.Open();
        var snapshot = provider.Capture();
        // Readings carry hardware and sensor types as text, so they are compared to names rather
        // than to enum values.
        Assert.Contains(snapshot.Readings, r => r.HardwareType == "Memory" && r.SensorType == "Load");
        Assert.True(snapshot.WorkingSetBytes > 0);

        provider.Dispose();
        Assert.Throws<ObjectDisposedException>(() => provider.Capture());
    }

    [Fact]
    public async Task MonitorYieldsSnapshotsUntilCancelled()
    {
        using var provider = new LibreHardwareMonitorProvider();
        using var cancellation = new CancellationTokenSource();
        var snapshots = new List<SensorSnapshot>();

        // Cancelling inside the loop makes the monitor's next wait throw rather than end quietly.
        // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () =>
        {
            await foreach (var snapshot in new SensorMonitor(provider).WatchAsync(
                MonitoringProfileOptions.For(MonitoringProfile.Gaming), cancellation.Token))
            {
                snapshots.Add(snapshot);
                if (snapshots.Count == 2) cancellation.Cancel();
            }
        });

        // Exactly two snapshots means the cancellation took effect before a third was captured.
        Assert.Equal(2, snapshots.Count);
        Assert.True(snapshots[1].CapturedAt > snapshots[0].CapturedAt);
    }

    [Fact]
    public async Task ServiceAnswersTheAppsClient()
    {
        using var provider = new LibreHardwareMonitorProvider();
        using var cancellation = new CancellationTokenSource();
        var service = new HardwareService(new SensorMonitor(provider)).RunAsync(MonitoringProfile.Basic, cancellation.Token);
        await using var client = new HardwareServiceClient();

        // The service is still starting in the background. The ping succeeds because the accept
        // loop starts before any snapshot exists, and the null reply relies on no snapshot being
        // stored yet.
        Assert.True(await client.PingAsync());
        Assert.Null(await client.GetSnapshotAsync());

        SensorSnapshot? snapshot = null;
        // Polls every 100 ms for up to 50 attempts, which is about 5 seconds, until the first
        // snapshot is served.
        for (var attempt = 0; snapshot is null && attempt < 50; attempt++)
        {
            await Task.Delay(100);
            snapshot = await client.GetSnapshotAsync();
        }

        // Assert.Single also fails if more than one reading matches.
        var cpuLoad = Assert.Single(snapshot!.Readings, r => r.HardwareType == "Cpu" && r.Name == "CPU Total");
        Assert.Equal("Load", cpuLoad.SensorType);
        Assert.InRange(cpuLoad.Value, 0, 100);

        cancellation.Cancel();
        // RunAsync rethrows the monitor's cancellation, because the watch runs on the caller's
        // token.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service);
    }

    [Fact]
    public async Task ServiceStopsWhenTheMonitorFails()
    {
        var provider = new LibreHardwareMonitorProvider();
        provider.Dispose();

        // The disposed provider makes the monitor fail at once. RunAsync must end with that
        // exception instead of serving on, and WaitAsync turns a hang into a TimeoutException
        // after 10 seconds.
        var service = new HardwareService(new SensorMonitor(provider)).RunAsync(MonitoringProfile.Gaming, CancellationToken.None);

        await Assert.ThrowsAsync<ObjectDisposedException>(() => service.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task ClientDropsTheLateReplyOfACancelledRequest()
    {
        using var cancellation = new CancellationTokenSource();
        using var stop = new CancellationTokenSource();
        // Without RunContinuationsAsynchronously, SetResult could run the awaiting code inline on
        // the thread that signals.
        var received = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var reply = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // A service that answers only once it is told to, after the client has given up its first request.
        var service = Task.Run(async () =>
        {
            while (true)
            {
                // Only one instance is allowed, so a single client is served at a time, and the
                // loop creates a new instance after each disconnect.
                await using var pipe = new NamedPipeServerStream(
                    HardwareServiceProtocol.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(stop.Token);
                try
                {
                    using var reader = new StreamReader(pipe);
                    await using var writer = new StreamWriter(pipe) { AutoFlush = true };
                    while (await reader.ReadLineAsync(stop.Token) is { } command)
                    {
                        // TrySetResult because every command reaches this point, and only the
                        // first one needs to signal.
                        received.TrySetResult();
                        await reply.Task;
                        await writer.WriteLineAsync(command == HardwareServiceProtocol.PingCommand
                            ? HardwareServiceProtocol.PongResponse
                            : HardwareServiceProtocol.NoSnapshotResponse);
                    }
                }
                catch (IOException)
                {
                }
            }
        });
        await using var client = new HardwareServiceClient();

        var ping = client.PingAsync(cancellation.Token);
        await received.Task;
        cancellation.Cancel();
        // The ping is cancelled while the fake service still holds its Pong.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => ping);
        reply.SetResult();
        // After release, the Pong for the cancelled ping is sent first. This request gets null
        // only if the client does not take that stale Pong as its answer.
        Assert.Null(await client.GetSnapshotAsync());

        stop.Cancel();
        // Only IOException is caught, so cancelling stop ends the fake service with
        // OperationCanceledException, whether it is waiting for a connection or for a line.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service);
    }

    [Fact]
    public async Task ServiceAnswersSeveralClientsAtOnce()
    {
        using var provider = new LibreHardwareMonitorProvider();
        using var cancellation = new CancellationTokenSource();
        var service = new HardwareService(new SensorMonitor(provider)).RunAsync(MonitoringProfile.Gaming, cancellation.Token);
        await using var first = new HardwareServiceClient();
        await using var second = new HardwareServiceClient();

        Assert.True(await first.PingAsync());
        Assert.True(await second.PingAsync());
        // Pinging the first client again after the second shows that both are served while
        // connected at the same time.
        Assert.True(await first.PingAsync());

        cancellation.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service);
    }

    [Fact]
    public async Task ClientReconnectsWhenTheServiceRestarts()
    {
        using var provider = new LibreHardwareMonitorProvider();
        var monitor = new SensorMonitor(provider);
        await using var client = new HardwareServiceClient();

        // One client and one monitor are reused across two runs, so the second ping succeeds only
        // if the client reaches the new service after the old pipes are gone.
        foreach (var run in new[] { 1, 2 })
        {
            using var cancellation = new CancellationTokenSource();
            var service = new HardwareService(monitor).RunAsync(MonitoringProfile.Gaming, cancellation.Token);
            Assert.True(await client.PingAsync());
            cancellation.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service);
        }
    }
}
