/*
 * Keeps a force plate streamer ready for acquisition: it calls Initialize when the streamer is not
 * Ready, then creates an event-loop scheduler on a background thread named after the device. An
 * acquisition scope runs its data worker on this scheduler, and Dispose disposes the scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;

using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Logging;
using static MotionCatalyst.Logging.StringIfNotFormattableStringAdapter;
namespace MelraLin.Collect.ForcePlate;

/// <summary>
/// Keeps a force plate device initialized and owns the scheduler its acquisition worker runs on.
/// </summary>
public sealed class ForcePlateDeviceOpenScope : IDisposable
{
    readonly EventLoopScheduler _workerScheduler;
    bool _isDisposed;

    public EventLoopScheduler WorkerScheduler => _workerScheduler;

    public ForcePlateDeviceOpenScope(IForcePlateStreamer streamer)
    {
        ArgumentNullException.ThrowIfNull(streamer);

        if (!streamer.Ready)
        {
            Log.Collect.Info("Initializing device.");
            streamer.Initialize();
            Log.Collect.Info("Initialized.");
        }

        var workerName = $"{nameof(ForcePlateDeviceOpenScope)}-{streamer.Identifier}";
        // A background thread does not keep the process alive if the scope is never disposed.
        _workerScheduler = new EventLoopScheduler(v => new Thread(v) { Name = workerName, IsBackground = true });
    }

    public void Dispose()
    {
        // Calls after the first do nothing.
        if (_isDisposed)
            return;
        try
        {
            _workerScheduler.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
