/*
 * Lets a running instance receive file paths from other launches over a local named pipe. The
 * constructor derives the pipe name from an identifier, and StartListeningAsync starts a
 * background loop that creates a server stream, waits for a client and hands each connection to
 * its own task, which reads one message and raises TakeFileReceived. SendTakeFilePathAsync is the
 * client side: it connects to the same name, writes the path as UTF-8 and reports the outcome as a
 * bool instead of throwing. The cancellation source links the loop to StopListening, which Dispose
 * calls before disposing that source.
 */
using MotionCatalyst.Logging;
using MelraLin.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Win32;

public sealed class InstanceCommunicationService : MelraLin.Win32.IInstanceCommunicationService, System.IDisposable
{
    private const string PipeNamePrefix = "MotionCatalyst_Instance_";
    private const int ConnectionTimeoutMs = 1000;
    /// <summary>
    /// The receiver makes one read into a buffer of this size, so a message is whatever that single
    /// read returns, at most 4096 bytes.
    /// </summary>
    private const int MaxMessageSize = 4096;

    private readonly string _pipeName;
    private CancellationTokenSource? _cancellationTokenSource;
    private Task? _listeningTask;
    private bool _isDisposed;

    public event Action<string>? TakeFileReceived;

    public InstanceCommunicationService(string applicationIdentifier)
    {
        if (string.IsNullOrWhiteSpace(applicationIdentifier))
            throw new ArgumentNullException(nameof(applicationIdentifier));

        // Sender and listener find each other only when both are built from the same identifier,
        // because the name depends on nothing else.
        _pipeName = PipeNamePrefix + PathHelper.SanitizePath(applicationIdentifier, "_").Replace("\\", "_");
    }

    public async Task StartListeningAsync(CancellationToken cancellationToken = default)
    {
        // A second call returns here without creating another source or loop.
        if (_listeningTask != null)
        {
            Log.App.Warn("Instance communication service is already listening");
            return;
        }

        // Linked so that either the caller's token or StopListening ends the loop.
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Not awaited: the loop runs on after its first await, and the task is kept so
        // StopListening can wait for it.
        _listeningTask = ListenForConnectionsAsync(_cancellationTokenSource.Token);

        Log.App.Info($"Started listening for instance communication on pipe: {_pipeName}");
        await Task.CompletedTask;
    }

    public async Task<bool> SendTakeFilePathAsync(string takeFilePath, CancellationToken cancellationToken = default)
    {
        try
        {
            // "." means the local machine; the Out direction pairs with the listener's In-only
            // server.
            using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.Asynchronous);

            // Use a reasonable timeout for connection
            await client.ConnectAsync(ConnectionTimeoutMs, cancellationToken);

            var messageBytes = Encoding.UTF8.GetBytes(takeFilePath);
            await client.WriteAsync(messageBytes, cancellationToken);
            // Blocks until the reader has consumed the bytes, so the client is not disposed before
            // delivery.
            client.WaitForPipeDrain();

            Log.App.Info($"Successfully sent take file path to existing instance: {takeFilePath}");
            return true;
        }
        catch (IOException ex)
        {
            // With no listener on this name, the connect attempt fails, and the method returns
            // false so the caller can carry on as the first instance.
            Log.App.Debug($"Could not connect to existing instance (likely no instance running): {ex.Message}");
            return false;
        }
        catch (TimeoutException ex)
        {
            Log.App.Debug($"Connection to existing instance timed out (likely no instance running): {ex.Message}");
            return false;
        }
        catch (Exception ex)
        {
            Log.App.Error(ex, "Error sending take file path to existing instance");
            return false;
        }
    }

    public void StopListening()
    {
        try
        {
            _cancellationTokenSource?.Cancel();

            if (_listeningTask != null)
            {
                try
                {
                    // Waits at most one second and then carries on even if the loop has not
                    // finished; any exception other than cancellation reaches the outer catch and
                    // is logged.
                    _listeningTask.Wait(TimeSpan.FromSeconds(1));
                }
                catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is OperationCanceledException))
                {
                    // Expected cancellation exceptions
                }
            }

            Log.App.Info("Stopped listening for instance communication");
        }
        catch (Exception ex)
        {
            Log.App.Error(ex, "Error stopping instance communication listener");
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            StopListening();
            _cancellationTokenSource?.Dispose();
        }
        finally
        {
            // Set in finally so that even a failed stop leaves later Dispose calls as no-ops.
            _isDisposed = true;
        }
    }

    private async Task ListenForConnectionsAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Allowing several instances lets the loop create a new server while earlier ones
                // are still being handled in background tasks.
                var server = new NamedPipeServerStream(
                    _pipeName,
                    PipeDirection.In,
                    NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                // Cancellation surfaces here as OperationCanceledException, which the catch below
                // turns into leaving the loop.
                await server.WaitForConnectionAsync(cancellationToken);

                if (server.IsConnected)
                {
                    // Not awaited, so the loop goes straight back to creating the next server; the
                    // background task owns this stream and disposes it.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await HandleClientConnectionAsync(server, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            Log.App.Error(ex, "Error handling client connection in background task");
                        }
                        finally
                        {
                            // Ensure server stream is properly disposed
                            if (server != null)
                            {
                                await server.DisposeAsync();
                            }
                        }
                    }, cancellationToken);
                }
                else
                {
                    await server.DisposeAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Expected when cancellation is requested
                break;
            }
            catch (Exception ex)
            {
                Log.App.Error(ex, "Error in instance communication listener");

                // Brief delay before retrying to avoid tight error loop
                await Task.Delay(ConnectionTimeoutMs, cancellationToken);
            }
        }
    }

    private async Task HandleClientConnectionAsync(NamedPipeServerStream server, CancellationToken cancellationToken)
    {
        try
        {
            var buffer = new byte[MaxMessageSize];
            var bytesRead = await server.ReadAsync(buffer, cancellationToken);

            if (bytesRead > 0)
            {
                // Only the bytes read are decoded, e.g. a 12-byte write yields a 12-byte string,
                // not 4096 characters.
                var takeFilePath = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                if (!string.IsNullOrEmpty(takeFilePath))
                {
                    Log.App.Info($"Received take file path from another instance: {takeFilePath}");
                    // Raised on a thread-pool thread from the background task, so handlers must do
                    // their own thread marshalling.
                    TakeFileReceived?.Invoke(takeFilePath);
                }
            }
        }
        catch (Exception ex)
        {
            Log.App.Error(ex, "Error handling client connection in instance communication");
        }
    }
}
