/*
 * Runs one pressure pad acquisition session. The constructor starts the streamer and a data worker
 * that polls ReadFromStreamer on the open scope's scheduler. OnDataReceived takes each batch,
 * applies optional zero-set correction, updates usage statistics and the hardware monitor, then
 * passes the samples to the buffer. A null batch ends the session by calling Dispose. The streamer
 * instance is also the lock that keeps reads, per-batch bookkeeping and the final shutdown of
 * monitor and statistics from overlapping.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Collect;
using TelnoRen.Collect.HardwareVersions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities.Threads.DataWorker;
using System.Reactive.Concurrency;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core.Calibration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Settings.Hardware;
using System.IO;

namespace MelraLin.Collect.PressurePad
{
    /// <summary>
    /// Represents an open device (buffer, streamer, and reading loop) instance, which should be disposed when you no longer need to use the 
    /// device. For each device instance you need to create a new device scope.
    /// </summary>
    internal sealed class PressurePadDeviceAcquisitionScope : IDisposable
    {
        /// <summary>
        /// Shared dispose stage read by the worker thread and by Dispose, and always passed by ref
        /// to ThreadSafeDisposeHelper.
        /// </summary>
        private int _disposeStage = ThreadSafeDisposeHelper.InitialDisposeStage;

        private readonly SingleAssignmentDisposable _workerSub = new();
        private readonly IPressureDataBuffer _buffer;
        private readonly HardwareDataMonitor _dataMonitor;
        private readonly IPressurePadStreamer _streamer;
        private readonly IPressurePadZeroSetCapture? _zeroSetDevice;
        private readonly PressureUsageStatistics? _usageStatistics;
        private readonly GenericDataWorker<IReadOnlyList<RawPressureSample>> _worker;

        private readonly IDisposable _streamerScope;

        public PressurePadDeviceAcquisitionScope(
            PressurePadOpenScope openScope,
            IPressurePadStreamer streamer,
            IPressureDataBuffer buffer,
            HardwareDataMonitor dataMonitor,
            PressurePadDeviceSettings pressurePadSettings,
            IApplicationPaths applicationPaths,
            IPressurePadZeroSetCapture? zeroSetDevice = null)
        {
            ArgumentNullException.ThrowIfNull(openScope);
            ArgumentNullException.ThrowIfNull(applicationPaths);
            _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
            _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            _dataMonitor = dataMonitor ?? throw new ArgumentNullException(nameof(dataMonitor));

            _zeroSetDevice = zeroSetDevice;

            // The path is always built, but statistics exist only when settings are present and
            // EnableUsageDiagnostics is set. Otherwise _usageStatistics stays null and every use
            // of it is skipped.
            string storedPath = Path.Combine(applicationPaths.TempDiagnosticsDir.FullName, "pressure-average.tsv");

            if (pressurePadSettings is not null && pressurePadSettings.EnableUsageDiagnostics)
            {
                _usageStatistics = new PressureUsageStatistics(storedPath);
            }

            _worker = new GenericDataWorker<IReadOnlyList<RawPressureSample>>(
                name: $"{nameof(PressurePadDeviceAcquisitionScope)}-{streamer.Identifier}",
                data: ReadFromStreamer,
                scheduler: openScope.WorkerScheduler);

            // All set. Now start.
            _streamerScope = _streamer.Start();
            // The streamer is started before the worker subscribes. Any worker exception sets
            // HasError and Error and is logged. The worker sequence is then replaced by one null
            // batch, which OnDataReceived treats as end of data and answers with Dispose.
            _workerSub.Disposable = _worker
                .Start()
                .Catch<IReadOnlyList<RawPressureSample>, Exception>(
                    e =>
                    {
                        HasError = true;
                        Error = e;
                        LogWorkerFailure(e);
                        return Observable.Return<IReadOnlyList<RawPressureSample>>(default);
                    })
                .Subscribe(OnDataReceived);

            if(streamer.Identifier.Type == PressurePadDeviceType.Zebris)
            {
                ShowZebrisAutoZeroSetDialog();
            }

            _buffer?.OnStarted();
            _dataMonitor.OnStarted();
        }

        public bool HasError { get; private set; }

        public Exception Error { get; private set; }

        private IReadOnlyList<RawPressureSample> ReadFromStreamer()
        {
            // Checked once without the lock so a disposing scope stops polling cheaply, then again
            // under the lock because Dispose may have begun while this thread waited. Returning
            // null tells OnDataReceived to end the session.
            if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
            {
                return null;
            }

            lock (_streamer)
            {
                if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
                {
                    return null;
                }

                return _streamer.Read();
            }
        }

        public void Dispose()
        {
            // When the helper reports that disposal has already started, the call returns and
            // teardown is not repeated. This also covers the calls made from OnDataReceived on the
            // worker thread.
            if (ThreadSafeDisposeHelper.StartDisposeCheck(ref _disposeStage))
            {
                return;
            }

            try
            {
                // Unsubscribe first to stop reading data and release buffer accesses.
                _workerSub.Dispose();

                // Stop the streaming in the streamer before actually disposing it.
                _streamerScope.Dispose();

                // Dispose the worker only after the finally disposing the streamer, because the streamer might still read some data from the device during the 
                // dispose process.
                _worker.Dispose();

                // The monitor is stopped and the statistics closed only while no read or batch
                // update holds the streamer lock. OnDataReceived rechecks the dispose stage under
                // the same lock, so it skips these objects afterwards.
                lock (_streamer)
                {
                    _dataMonitor.OnStopped();

                    _usageStatistics?.Dispose();
                }
            }
            finally
            {
                ThreadSafeDisposeHelper.MarkAsDisposed(ref _disposeStage);
            }
        }

        /// <summary>
        /// Shows a please-wait message for Zebris pads on a background task and returns at once. A
        /// 5000 ms timer, started before the message is sent, stops itself and closes the dialog
        /// the first time it elapses.
        /// </summary>
        private void ShowZebrisAutoZeroSetDialog()
        {
            // Do this in a separate thread so it doesn't block the main thread.
            Task.Factory.StartNew(() =>
            {
                Log.Model.Debug("Showing Zebris auto zeroset dialog.");

                var waitDialogMessage = new ShowPleaseWaitDialogMessage("Calibrating the balance plate.", "Please make sure no one is standing on the plate while calibrating or the readings will not be correct. To repeat the calibration, simply stop and start the measurement again.", "Please wait...");
                var closeZebrisAutoZeroSetDialogTimer = new System.Timers.Timer(5000);
                closeZebrisAutoZeroSetDialogTimer.Elapsed += (_, _) =>
                {
                    closeZebrisAutoZeroSetDialogTimer.Stop();
                    waitDialogMessage.CloseDialog();
                    Log.Model.Debug("Closed Zebris auto zeroset dialog.");
                };
                closeZebrisAutoZeroSetDialogTimer.Start();

                Messenger.Default.Send(waitDialogMessage);
            }).ForgetAsync();
        }

        /// <summary>
        /// Port setup aborts and connect no-reply cases are logged at info level with only their
        /// message. Every other exception is logged as an error together with the exception.
        /// </summary>
        private static void LogWorkerFailure(Exception e)
        {
            // Not a real error, so log only as info.
            if (e is PressurePadPortSetupAbortedException or PressurePadConnectNoReplyException)
            {
                Log.Collect.Info($"Data worker stopped. {e.Message}");
                return;
            }

            Log.Collect.Error(e, "Data worker failed");
        }

        private void OnDataReceived(IReadOnlyList<RawPressureSample>? frames)
        {
            if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
            {
                return;
            }

            // Null arrives when a read saw disposal or when the worker failed, and either way the
            // session ends here.
            if (frames is null)
            {
                Dispose();
                return;
            }

            try
            {
                var sampleList = frames;

                // Apply zero set correction if available
                if (_zeroSetDevice is not null)
                {
                    // Each frame is corrected on its own into a new list, and all later consumers
                    // see only that list.
                    sampleList = frames
                        .Select(frame => _zeroSetDevice.ApplyZeroSetCorrection(frame))
                        .ToList();
                }

                lock (_streamer)
                {
                    if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
                    {
                        return;
                    }

                    // Do not block the data transfer. Any blocking should be done in the service
                    // layer level.
                    _usageStatistics?.OnData(_streamer, sampleList);

                    _dataMonitor.OnBatchReceived(sampleList.Select(s => s.Time).ToList());
                }

                // Buffer delivery happens outside the streamer lock, so buffer work does not hold
                // up reads or Dispose.
                _buffer?.OnDataReceived(sampleList);
            }
            catch (Exception e)
            {
                // A failure in correction, statistics, monitoring or buffering records the error
                // and ends the session, the same way a worker failure does.
                HasError = true;
                Error = e;
                Log.Collect.Error(e);
                Dispose();
            }
        }
    }
}
