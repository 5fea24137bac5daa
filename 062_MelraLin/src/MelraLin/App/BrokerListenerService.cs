using System.IO.Pipes;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace MelraLin.App;

/// <summary>
/// The named-pipe listener behind the broker debug panel (developer only). While it runs it waits
/// on the pipe "mc-broker-&lt;process id&gt;", open to the current user only, for one client at a
/// time: it answers the hand-shake of a process started with "--broker-pipe NAME" (085
/// BrokerHandshakeContext: "HELLO pid" is answered "OK") and logs every other line the client
/// sends, until it disconnects; then it waits for the next one. Registered by StartupModel in the
/// view-model scope, which disposes it (and so stops it) when the GUI ends.
/// </summary>
public sealed class BrokerListenerService : IBrokerListenerService, IDisposable
{
    private readonly object _gate = new();
    private CancellationTokenSource? _cts;
    private Task? _listenTask;

    public bool IsRunning
    {
        get
        {
            lock (_gate)
            {
                return _cts != null;
            }
        }
    }

    public string PipeName { get; private set; } = string.Empty;

    public event EventHandler StateChanged;

    public Task<string> StartAsync()
    {
        lock (_gate)
        {
            if (_cts != null)
            {
                return Task.FromResult($"Already listening on pipe {PipeName}");
            }

            PipeName = $"mc-broker-{Environment.ProcessId}";
            var cts = new CancellationTokenSource();
            _cts = cts;
            var pipeName = PipeName;
            _listenTask = Task.Run(() => ListenAsync(pipeName, cts));
        }

        Log.App.Info($"Broker listener started on pipe {PipeName}.");
        StateChanged?.Invoke(this, EventArgs.Empty);
        return Task.FromResult($"Listening on pipe {PipeName}");
    }

    public async Task StopAsync()
    {
        var (cts, listenTask) = Detach();
        if (cts == null)
        {
            return;
        }

        cts.Cancel();
        try
        {
            await listenTask!.ConfigureAwait(false);
        }
        finally
        {
            cts.Dispose();
            Log.App.Info("Broker listener stopped.");
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        var (cts, _) = Detach();
        cts?.Cancel();
    }

    private (CancellationTokenSource? Cts, Task? ListenTask) Detach()
    {
        lock (_gate)
        {
            var detached = (_cts, _listenTask);
            _cts = null;
            _listenTask = null;
            PipeName = string.Empty;
            return detached;
        }
    }

    private async Task ListenAsync(string pipeName, CancellationTokenSource cts)
    {
        var ct = cts.Token;
        try
        {
            while (!ct.IsCancellationRequested)
            {
                await using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await server.WaitForConnectionAsync(ct).ConfigureAwait(false);
                Log.App.Info($"Broker client connected on pipe {pipeName}.");

                using var reader = new StreamReader(server);
                using var writer = new StreamWriter(server) { AutoFlush = true };
                string? line;
                while ((line = await reader.ReadLineAsync(ct).ConfigureAwait(false)) != null)
                {
                    if (line.StartsWith("HELLO ", StringComparison.Ordinal))
                    {
                        Log.App.Info($"Broker client process {line.Substring(6).Trim()} connected.");
                        await writer.WriteLineAsync("OK".AsMemory(), ct).ConfigureAwait(false);
                        continue;
                    }
                    Log.App.Info($"Broker client: {line}");
                }

                Log.App.Info("Broker client disconnected.");
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Stopped.
        }
        catch (Exception e)
        {
            // The pipe failed (e.g. the name is taken): the listener ends as if stopped.
            Log.App.Error(e, $"Broker listener on pipe {pipeName} failed.");
            bool wasCurrent;
            lock (_gate)
            {
                wasCurrent = ReferenceEquals(_cts, cts);
            }
            if (wasCurrent)
            {
                Detach();
                cts.Dispose();
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
