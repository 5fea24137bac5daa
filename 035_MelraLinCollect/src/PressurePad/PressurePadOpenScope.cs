/*
 * Prepares a pressure pad for acquisition. It initializes the streamer if needed, turns an
 * initialization error the device reports into an exception, and provides the scheduler the
 * acquisition worker runs on. When no scheduler is supplied, it creates an event loop on its own
 * named background thread and disposes it along with the scope. A supplied scheduler is left to
 * its owner.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace MelraLin.Collect.PressurePad
{
    /// <summary>
    /// Represents an open device (streamer and writer thread) instance, which should be disposed when you no longer need to use the device.
    /// For each device instance you need to create a new device scope.
    /// </summary>
    internal sealed class PressurePadOpenScope : IDisposable
    {
        private readonly IScheduler _workerScheduler;
        private readonly bool _workerSchedulerIsOwned;
        private bool _isDisposed;

        public PressurePadOpenScope(IPressurePadStreamer streamer)
            : this(streamer, null)
        {
        }

        internal PressurePadOpenScope(IPressurePadStreamer streamer, IScheduler? workerScheduler)
        {
            ArgumentNullException.ThrowIfNull(streamer);

            // Because some of the device-specific initialization expects the configuration, initialize the device before starting 
            // the streaming.
            if (!streamer.IsInitialized)
            {
                Initialize(streamer);
            }

            var workerName = $"{nameof(PressurePadOpenScope)}-{streamer.Identifier}";
            _workerScheduler = workerScheduler ??
                new EventLoopScheduler(v => new Thread(v) { Name = workerName, IsBackground = true });
            _workerSchedulerIsOwned = workerScheduler is null;
        }

        private static void Initialize(IPressurePadStreamer streamer)
        {
            Log.Collect.Info("Initializing device.");

            PressurePadError? reported = null;

            // Keeps only the last error reported during Initialize. The handler is detached in
            // finally, so it does not stay attached after this call even when Initialize throws.
            void Handler(IPressurePadStreamer sender, PressurePadErrorEventArgs args) => reported = args.Error;

            streamer.Error += Handler;
            try
            {
                streamer.Initialize();
            }
            finally
            {
                streamer.Error -= Handler;
            }

            if (streamer.IsInitialized)
            {
                Log.Collect.Info("Initialized.");
                return;
            }

            // A reported error is thrown only when initialization did not complete. With no error
            // reported, the constructor continues with an uninitialized streamer and only logs it.
            if (reported is { } error)
            {
                throw new PressurePadNotInitializedException(streamer.Identifier, error.FriendlyErrorMessage, error.Exception);
            }

            Log.Collect.Info("Initialization is not finished, and the device reported no error.");
        }

        public IScheduler WorkerScheduler => _workerScheduler;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                if (_workerSchedulerIsOwned && _workerScheduler is EventLoopScheduler eventLoopScheduler)
                {
                    eventLoopScheduler.Dispose();
                }
            }
            finally
            {
                // Set in finally, so a second Dispose does nothing even if disposing the scheduler
                // threw.
                _isDisposed = true;
            }
        }
    }
}
