/*
 * Runs a named-pipe server that answers line-based requests with the newest sensor snapshot, while
 * a monitor keeps replacing that snapshot. RunAsync starts the accept loop first and then feeds
 * the monitor's stream into _latest. Each accepted connection goes to its own handler, which reads
 * commands and writes one reply line each until the client disconnects.
 */
using System.IO.Pipes;
using System.Text.Json;
using BridaTec.Core;

namespace BridaTec.Sensors;

// Serves the latest snapshot on HardwareServiceProtocol.PipeName, one line per request, to any number of clients.
public sealed class HardwareService(SensorMonitor monitor)
{
    /// <summary>
    /// Null until the first snapshot arrives. The watch loop writes it, and every client handler
    /// reads whichever whole snapshot is current at that moment.
    /// </summary>
    private SensorSnapshot? _latest;

    public async Task RunAsync(MonitoringProfile profile, CancellationToken cancellationToken)
    {
        // Linked so that the caller's token stops the accept loop, and the finally can also stop
        // it when monitoring ends or throws on its own.
        using var serving = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var serve = ServeAsync(serving.Token);
        try
        {
            await WatchAsync(profile, cancellationToken);
        }
        finally
        {
            // Without new snapshots there is nothing to serve: stop, and let the monitor's end or failure surface.
            serving.Cancel();
            // SuppressThrowing waits for the accept loop to dispose its waiting pipe but drops
            // that loop's cancellation exception, so what RunAsync throws comes from the watch.
            await serve.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
        }
    }

    private async Task WatchAsync(MonitoringProfile profile, CancellationToken cancellationToken)
    {
        await foreach (var snapshot in monitor.WatchAsync(MonitoringProfileOptions.For(profile), cancellationToken))
            _latest = snapshot;
    }

    private async Task ServeAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            // A new server instance is created for each client. MaxAllowedServerInstances lets
            // earlier connections stay open while the next instance waits.
            var pipe = new NamedPipeServerStream(
                HardwareServiceProtocol.PipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);
            try
            {
                await pipe.WaitForConnectionAsync(cancellationToken);
            }
            catch
            {
                await pipe.DisposeAsync();
                throw;
            }
            // Not awaited: the handler takes ownership of the connected pipe and disposes it, and
            // the loop goes straight back to waiting for the next client.
            _ = AnswerClientAsync(pipe, cancellationToken);
        }
    }

    private async Task AnswerClientAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
    {
        await using (pipe)
        using (var reader = new StreamReader(pipe))
        await using (var writer = new StreamWriter(pipe) { AutoFlush = true })
        {
            try
            {
                while (await reader.ReadLineAsync(cancellationToken) is { } command)
                    await writer.WriteLineAsync(Answer(command));
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException)
            {
                // The client went away or the service is stopping.
            }
        }
    }

    /// <summary>
    /// Unknown commands get an empty line, so every request line gets exactly one reply line.
    /// </summary>
    private string Answer(string command) => command switch
    {
        HardwareServiceProtocol.PingCommand => HardwareServiceProtocol.PongResponse,
        HardwareServiceProtocol.GetSnapshotCommand => _latest is { } snapshot
            ? JsonSerializer.Serialize(snapshot, HardwareJsonContext.Default.SensorSnapshot)
            : HardwareServiceProtocol.NoSnapshotResponse,
        _ => string.Empty
    };
}
