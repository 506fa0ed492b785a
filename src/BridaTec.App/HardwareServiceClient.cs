/*
 * Talks to a local hardware service over a named pipe, one text line per command and one line per
 * reply. Both public requests go through SendCommandAsync, which holds a one-slot semaphore so
 * only one exchange uses the shared pipe, reader and writer at a time. The pipe is opened on first
 * use and rebuilt after failures, with one reconnect-and-retry on an IOException. Disposal takes
 * the same gate, so it waits for a command already in progress.
 */
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using BridaTec.Core;

namespace BridaTec.App;

public sealed class HardwareServiceClient : IAsyncDisposable
{
    private readonly SemaphoreSlim _requestGate = new(1, 1);
    private NamedPipeClientStream? _pipe;
    private StreamReader? _reader;
    private StreamWriter? _writer;
    private bool _disposed;

    public async Task<bool> PingAsync(CancellationToken cancellationToken = default)
    {
        return await SendCommandAsync(HardwareServiceProtocol.PingCommand, cancellationToken) == HardwareServiceProtocol.PongResponse;
    }

    public async Task<SensorSnapshot?> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        string response = await SendCommandAsync(HardwareServiceProtocol.GetSnapshotCommand, cancellationToken);
        // A blank reply or the no-snapshot marker gives null instead of a deserialization attempt.
        if (string.IsNullOrWhiteSpace(response) || response == HardwareServiceProtocol.NoSnapshotResponse)
        {
            return null;
        }

        return JsonSerializer.Deserialize(response, HardwareJsonContext.Default.SensorSnapshot);
    }

    private async Task<string> SendCommandAsync(string command, CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        await _requestGate.WaitAsync(cancellationToken);
        try
        {
            // The loop runs at most twice: only attempt 0 is caught and retried, so a second
            // IOException reaches the caller.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    await EnsureConnectedAsync(cancellationToken);
                    await _writer!.WriteLineAsync(command);
                    return await _reader!.ReadLineAsync(cancellationToken)
                        ?? throw new IOException("Hardware service disconnected.");
                }
                catch (IOException) when (attempt == 0 && !cancellationToken.IsCancellationRequested)
                {
                    // Drops the broken pipe so the next pass through EnsureConnectedAsync opens a
                    // fresh one.
                    ResetConnection();
                }
                catch (OperationCanceledException)
                {
                    // The reply to a command already written may still come: drop the pipe, so the next command can't read it.
                    ResetConnection();
                    throw;
                }
            }
        }
        finally
        {
            _requestGate.Release();
        }
    }

    private async Task EnsureConnectedAsync(CancellationToken cancellationToken)
    {
        // A live pipe is reused; otherwise any stale objects are cleared before reconnecting.
        if (_pipe?.IsConnected == true)
        {
            return;
        }

        ResetConnection();
        _pipe = new NamedPipeClientStream(
            ".",
            HardwareServiceProtocol.PipeName,
            PipeDirection.InOut,
            PipeOptions.Asynchronous);

        // Waits up to 3000 ms for the service.
        await _pipe.ConnectAsync(3000, cancellationToken);
        // leaveOpen lets ResetConnection dispose the pipe itself, after the reader and writer.
        _reader = new StreamReader(_pipe, leaveOpen: true);
        // AutoFlush sends each command at once, before the reply is awaited.
        _writer = new StreamWriter(_pipe, leaveOpen: true) { AutoFlush = true };
    }

    private void ResetConnection()
    {
        try
        {
            _writer?.Dispose();
        }
        catch (IOException)
        {
            // The service closed the pipe: there is nothing left to flush.
        }

        _reader?.Dispose();
        _pipe?.Dispose();
        _writer = null;
        _reader = null;
        _pipe = null;
    }

    public async ValueTask DisposeAsync()
    {
        // Fast path only; the flag is checked again under the gate, since two callers can both
        // pass here.
        if (_disposed)
        {
            return;
        }

        await _requestGate.WaitAsync();
        try
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            ResetConnection();
        }
        finally
        {
            _requestGate.Release();
            // The gate is disposed once the client is marked disposed.
            _requestGate.Dispose();
        }
    }
}
