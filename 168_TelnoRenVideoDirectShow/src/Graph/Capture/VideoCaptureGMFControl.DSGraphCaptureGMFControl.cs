/*
 * Runs a two-graph DirectShow capture: a source graph keeps live camera frames buffered in the GMF
 * bridge sink filter, and on request a separate encoding graph is built, bridged to it, fed the
 * frames of a chosen time span and written to a file. StartBuffering builds everything through
 * Create and runs the source graph, while a background alert loop polls the sink's buffer and
 * raises ReadyToCaptureChanged once it holds more than 3 s. StartCapture hands the span to a new
 * release thread, which pauses buffering, pulls the frames, rebases their timestamps and delivers
 * them, then tears the encoder down, raises the completion events and restarts buffering.
 * _syncRoot guards buffering state and teardown, _releaseThreadLock lines the release thread up
 * with AbortCapture and Dispose, and Destroy returns everything to the unbuilt state after any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using MelraLin.Utils;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.DirectShow.Graph.Capture
{
    // The bridge's own definitions, not the older ones of the same names in TelnoRen.Video.DirectShow.
    using IBufferTrigger = global::TelnoRen.Video.DirectShow.Definitions.TelnoRen.IBufferTrigger;
    using eFormatType = global::TelnoRen.Video.DirectShow.Definitions.TelnoRen.eFormatType;

    public partial class VideoCaptureGMFControl
    {
        /// <summary>
        /// Holds all graph state for one owner control; the owner hands it out through
        /// ThreadSafeWrapper proxies, and the members marked with the Dispatcher synchronization
        /// attribute are the ones meant to be called that way, while the alert loop and
        /// ReleaseFromBuffer run on threads of their own.
        /// </summary>
        public class DSGraphCaptureGMFInternal : IGraphCaptureToFile, IBufferingCapture, IDisposable, ICaptureWindow, IBufferTriggerProgressCallback
        {
            /// <summary>
            /// Window message id that HandleWindowMessage reads as release progress, with WParam
            /// over LParam giving the fraction; registered in Create and removed in Destroy.
            /// </summary>
            private const int GMFMessageConst = 7964375;
            private const bool PauseBufferingWhenDoingCapture = true;
            private readonly VideoCaptureGMFControl _owner;
            /// <summary>
            /// Endpoint attached to each encoding graph as CreateRenderGraph builds it; kept here
            /// because an encoder only exists during a capture.
            /// </summary>
            private IVideoEndpoint _videoWindowCapture;
            /// <summary>
            /// Set by AbortCapture and read by the release thread; once set, remaining frames are
            /// released without delivery, the end-of-stream wait is skipped and the written file is
            /// deleted.
            /// </summary>
            private bool _abortCapture;
            private bool _created;
            private bool _disposing;
            private bool _runAlertThread;
            /// <summary>
            /// Makes the alert loop raise ReadyToCaptureChanged(true) at most once per
            /// StartBuffering, which clears it again.
            /// </summary>
            private bool _hasFiredReadyToCapture;
            private Thread _readyToCaptureAlertThread;
            private Thread _releaseThread;
            private DSGraphCaptureGMFSource _gmfGraphSource;
            private DSGraphCaptureGMFEncoder _gmfGraphEncoder;
            private IDShowStreamGMFBridgeController2 _gmfController;
            /// <summary>
            /// Wall-clock time of the last StartBuffering; the alert loop looks at the buffer only
            /// once more than 3 s have passed since it.
            /// </summary>
            private DateTime _bufferingStartedTime;
            private DateTime _captureStartedTime;
            /// <summary>
            /// Held by the release thread for its whole run, so AbortCapture and Dispose block on
            /// it until a capture has wound down.
            /// </summary>
            private readonly object _releaseThreadLock = new object();
            /// <summary>
            /// Guards buffering start and stop, teardown and the alert loop's buffer query; Monitor
            /// locks are reentrant, so Destroy can call StopBuffering while already holding it.
            /// </summary>
            private readonly object _syncRoot = new object();
            private readonly object _threadAlertLock = new object();
            /// <summary>
            /// Every endpoint passed to SetVideoElementBuffering; each new source graph gets all of
            /// them, so previews come back after a Destroy and rebuild.
            /// </summary>
            private readonly List<IVideoEndpoint> _videoWindowsBuffer = new List<IVideoEndpoint>();
            /// <summary>
            /// Set once GetFramesAndDeliver has paused the source graph, telling ReleaseFromBuffer
            /// to call StartBuffering again when the capture ends.
            /// </summary>
            private bool _bufferingPausedForCapture;
            private bool _cameraLost;
            private readonly ISCLogger _logger;
            /// <summary>
            /// True only while frames are being delivered, so AbortCapture does nothing during
            /// graph building or teardown.
            /// </summary>
            private bool _canAbortCapture;
            /// <summary>
            /// Records that StartCapture made up a temp file name, so CreateRenderGraph clears
            /// DestinationFileName after handing it to the encoder and the next capture gets a
            /// fresh name.
            /// </summary>
            private bool _generatedFileName;

            /// <summary>
            /// Subtracted from the sink's buffer times and added to trigger offsets, which puts
            /// both on one time base before they are compared.
            /// </summary>
            private TimeSpan SyncCorrection { get; set; }

            public DSGraphCaptureGMFInternal(
                ISCLogger logger,
                VideoCaptureGMFControl owner,
                TimeSpan syncCorrection)
            {
                _owner = owner;
                _logger = logger;
                SyncCorrection = syncCorrection;
                _logger.Info("DSGraphCaptureGMFInternal: SyncCorrection: " + SyncCorrection);
            }

            public void Dispose()
            {
                // Taking the release lock waits for a running capture to finish; _disposing makes
                // a release thread that has not reached its lock yet return without touching the
                // graphs.
                lock (_releaseThreadLock)
                {
                    _disposing = true;
                    Destroy();
                    // Forces a collection and runs pending finalizers so runtime wrappers of COM
                    // objects dropped by Destroy are finalized before Dispose returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            /// <summary>
            /// This thread triggers the ReadyToCaptureChanged event when it decides the conditions to capture are met
            /// </summary>
            private void ReadyToCaptureAlertThread()
            {
                // Runs until Destroy clears _runAlertThread, checking about every 100 ms; the
                // sleep happens while _threadAlertLock is held.
                while (_runAlertThread)
                {
                    lock (_threadAlertLock)
                    {
                        // Checks the buffer only while buffering with the camera present, not yet
                        // signalled, and at least 3 s after StartBuffering.
                        if (IsBuffering && !_cameraLost && !_hasFiredReadyToCapture &&
                            DateTime.Now - _bufferingStartedTime > TimeExtensions.s(3))
                        {
                            // approximate amount of seconds we can capture right now, fire start capture event
                            lock (_syncRoot)
                            {
                                try
                                {
                                    var bridge = (IBufferTrigger)_gmfGraphSource.SinkFilter;
                                    var freeSize = 0;
                                    var buffSize = 0;
                                    // get buffer size and free size(now)
                                    var hr = bridge.GetBufferSize(ref freeSize, ref buffSize);
                                    DsError.ThrowExceptionForHR(hr);
                                    long tS;
                                    long tE;
                                    hr = bridge.GetBufferTimes(out tS, out tE);
                                    DsError.ThrowExceptionForHR(hr);
                                    // Example: sink times of 12 s and 16.5 s with SyncCorrection
                                    // 0.5 s give start 11.5 s, end 16 s and total 4.5 s, which
                                    // passes the 3 s test; a 2 s total leaves the flag clear and
                                    // the next pass tries again.
                                    var start = TimeSpan.FromTicks(tS) - SyncCorrection;
                                    var end = TimeSpan.FromTicks(tE) - SyncCorrection;
                                    var total = end - start;
                                    if (total > TimeExtensions.s(3))
                                    {
                                        _logger.DebugFormat("VideoCaptureGMFControl: ReadyToCaptureChanged, Video buffer, size: {0}/{1}, start/end: {2} {3}, total: {4}",
                                                     buffSize, freeSize, start, end, total);
                                        // Posted with BeginInvoke so the loop does not wait on the
                                        // owner's thread while it holds both locks.
                                        _owner.BeginInvoke(_owner.ReadyToCaptureChanged, _owner, true);
                                        _hasFiredReadyToCapture = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failed query is only logged; the flag stays clear, so the
                                    // next pass retries.
                                    _logger.Error("VideoCaptureGMFControl: Failed to log buffer details before ReadyToCaptureChanged: " + e);
                                }
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
            }

            public bool IsBuffering { get; private set; }

            public bool IsCapturing { get; private set; }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void StartBuffering()
            {
                // Repeat calls while buffering do nothing; Create is a no-op once built, so after
                // PauseBuffering this only runs the existing source graph again.
                if (IsBuffering)
                {
                    return;
                }
                _logger.Info("VideoCaptureGMFControl.StartBuffering");
                try
                {
                    Create();
                    // Flags and events are set only after Run succeeds, so a failing Run leaves
                    // IsBuffering false and the catch tears the graphs down.
                    _gmfGraphSource.Run();
                    IsBuffering = true;
                    _bufferingStartedTime = DateTime.Now;
                    _bufferingPausedForCapture = false;
                    _hasFiredReadyToCapture = false;
                    _abortCapture = false;
                    _cameraLost = false;
                    _owner.BufferingChanged(_owner, true);
                    // Ready is reported false here; the alert loop reports true once the buffer
                    // holds more than 3 s.
                    _owner.ReadyToCaptureChanged(_owner, false);
                    _logger.Info("VideoCaptureGMFControl.StartBuffering: Buffering started / Source graph running");
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureGMFControl.StartBuffering failed " + e);
                    _owner.FireError(new VideoError(e));
                    // Destroy returns to the unbuilt state, so the next StartBuffering rebuilds
                    // the controller and graphs through Create.
                    Destroy();
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void StopBuffering()
            {
                _logger.Debug("VideoCaptureGMFControl.StopBuffering");
                lock (_syncRoot)
                {
                    try
                    {
                        if (IsBuffering)
                        {
                            // AbortCapture acts only while frames are being delivered; otherwise
                            // the release thread keeps running while the source graph stops.
                            if (IsCapturing)
                            {
                                AbortCapture();
                            }
                            if (_gmfGraphSource != null)
                            {
                                _gmfGraphSource.Stop();
                            }
                            IsBuffering = false;
                            _abortCapture = false;
                            _cameraLost = false;
                            _owner.ReadyToCaptureChanged(_owner, false);
                            _owner.BufferingChanged(_owner, false);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("VideoCaptureGMFControl.StopBuffering failed: " + e);
                        // IsBuffering is cleared before Destroy, so the StopBuffering call inside
                        // Destroy skips the buffering block instead of failing the same way again.
                        IsBuffering = false;
                        _owner.FireError(new VideoError(e));
                        Destroy();
                    }
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void PauseBuffering()
            {
                _logger.Info("VideoCaptureGMFControl.PauseBuffering");
                try
                {
                    // Create rebuilds the graphs if a failure destroyed them; IsBuffering then
                    // goes false without a BufferingChanged event, and ReleaseFromBuffer restarts
                    // buffering through StartBuffering.
                    Create();

                    if (_gmfGraphSource != null)
                    {
                        _gmfGraphSource.Pause();
                    }
                    IsBuffering = false;
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureGMFControl.PauseBuffering: failed: " + e);
                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void StartCapture(TimeSpan timeStart, TimeSpan timeEnd)
            {
                // A second StartCapture while one is running is logged and ignored, because
                // IsCapturing is set before the release thread starts.
                if (IsCapturing)
                {
                    _logger.Info("VideoCaptureGMFControl.StartCapture: Tried to StartCapture when already capturing");
                    return;
                }
                _logger.Debug("VideoCaptureGMFControl.StartCapture");
                try
                {
                    // These exceptions reach the catch below, which reports the error and destroys
                    // the graphs.
                    if (!IsBuffering)
                    {
                        throw new Exception("VideoCaptureGMFControl.StartCapture: Tried to StartCapture when not buffering");
                    }
                    if (_cameraLost)
                    {
                        throw new Exception("VideoCaptureGMFControl.StartCapture: Tried to StartCapture when camera lost");
                    }
                    _owner.ReadyToCaptureChanged(_owner, false);

                    // generate a filename if the user didn't provide one
                    _generatedFileName = DestinationFileName == null;
                    if (DestinationFileName == null)
                    {
                        DestinationFileName = Path.GetTempFileName();
                        _logger.Info("VideoCaptureGMFControl.StartCapture: No destination filename set, using Path.GetTempFileName()");
                    }
                    _logger.Info("VideoCaptureGMFControl.StartCapture: Starting capture to file: " + DestinationFileName);

                    IsCapturing = true;
                    _abortCapture = false;
                    _captureStartedTime = DateTime.Now;

                    _logger.Info("VideoCaptureGMFControl.StartCapture: Capture starting / starting encoding graph");
                    // The release work runs on its own thread so the caller is not blocked;
                    // timeStart and timeEnd are on the same base as the source graph's StartTime,
                    // which GetFramesAndDeliver subtracts.
                    _releaseThread = new Thread(() => ReleaseFromBuffer(timeStart, timeEnd)) { Name="VideoCaptureGMFControl: Frame encoding thread" };
                    _releaseThread.Start();
                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureGMFControl.StartCapture failed: " + e);
                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void AbortCapture()
            {
                if (!IsCapturing)
                {
                    _logger.Info("VideoCaptureGMFControl.AbortCapture: Tried AbortCapture when not capturing");
                    return;
                }
                // Outside frame delivery an abort request is dropped, so the capture runs to its
                // end.
                if (!_canAbortCapture)
                {
                    _logger.Info("VideoCaptureGMFControl.AbortCapture: Tried AbortCapture but _canAbortCapture is not true");
                    return;
                }
                try
                {
                    // The delivery loop checks this flag before each frame.
                    _abortCapture = true;

                    // wait for the render thread to abort
                    lock (_releaseThreadLock)
                    {
                        _logger.Debug("VideoCaptureGMFControl.AbortCapture: Release thread lock aquired");
                    }
                    // Cleared before StopBuffering so that call does not turn back into
                    // AbortCapture; stopping and starting then reruns the source graph with fresh
                    // session flags.
                    IsCapturing = false;
                    if (IsBuffering)
                    {
                        StopBuffering();
                        StartBuffering();
                    }

                }
                catch (Exception e)
                {
                    _logger.Error("VideoCaptureGMFControl.AbortCapture failed: " + e);
                    _owner.FireError(new VideoError(e));
                    Destroy();
                }
            }

            public double FrameRate
            {
                get { return _gmfGraphSource.FrameRate; }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public string DestinationFileName { get; set; }

            private void ReleaseFromBuffer(TimeSpan timeStart, TimeSpan timeEnd)
            {
                // A release thread started just before Dispose leaves the graphs alone.
                if (_disposing)
                {
                    return;
                }
                lock (_releaseThreadLock)
                {
                    try
                    {
                        // The encoder is rendered and its GraphComplete handler attached before
                        // Run, so the completion signal cannot come before anyone listens.
                        CreateRenderGraph();
                        _gmfGraphEncoder.Render();

                        var graphEncodingComplete = new ManualResetEvent(false);
                        _gmfGraphEncoder.GraphComplete += graph => graphEncodingComplete.Set();

                        _logger.Debug("VideoCaptureGMFControl.ReleaseFromBuffer: Connecting source and encoding graph");
                        // Connects the source graph's sink filter to the encoder's source filter
                        // so delivered frames flow into the file graph.
                        _gmfController.BridgeGraphs(_gmfGraphSource.SinkFilter, _gmfGraphEncoder.SourceFilter);

                        _logger.Debug("VideoCaptureGMFControl.ReleaseFromBuffer: Running encoding graph");
                        _gmfGraphEncoder.Run();

                        GetFramesAndDeliver(timeStart, timeEnd);

                        // Tells the controller no more frames follow; the wait below expects
                        // GraphComplete after this.
                        _gmfController.NoMoreSegments();

                        if (!_abortCapture)
                        {
                            var waitStart = DateTime.Now;
                            // Waits at most 3 s; a timeout is only logged and teardown goes on.
                            if (!graphEncodingComplete.WaitOne(TimeExtensions.s(3)))
                            {
                                var waitDuration = DateTime.Now - waitStart;
                                _logger.Warn(
                                    $"VideoCaptureGMFControl.ReleaseFromBuffer: Timed out while waiting for CaptureComplete after EOS, having waited {waitDuration}");
                            }
                        }
                        _gmfGraphEncoder.Stop();

                        _logger.Debug("VideoCaptureGMFControl.ReleaseFromBuffer: Splitting source and encoding graph");
                        // Splitting the graphs before disposing the encoder leaves the sink
                        // without a downstream partner.
                        _gmfController.BridgeGraphs(null, null);


                        // The name is taken before the encoder is disposed, for deleting an
                        // aborted file or for EncodingSaved.
                        var destinationFileName = _gmfGraphEncoder.DestinationFileName;
                        _gmfGraphEncoder.DestinationFileName = null;
                        DisposeUtils.Dispose(ref _gmfGraphEncoder);

                        // delete file if we aborted the capture
                        if (_abortCapture)
                        {
                            try
                            {
                                if (destinationFileName != null && File.Exists(destinationFileName))
                                {
                                    File.Delete(destinationFileName);
                                    _logger.Debug("VideoCaptureGMFControl.ReleaseFromBuffer: Deleted aborted file capture: " + destinationFileName);
                                }
                            }
                            catch
                            {
                                _logger.Error("VideoCaptureGMFControl.ReleaseFromBuffer: After aborting capture, could not delete file: " + destinationFileName);
                            }
                        }

                        // EncodingComplete is raised after an abort as well; EncodingSaved only
                        // when not aborted and a file name was set.
                        _owner.EncodingComplete(_owner, _owner.VideoSource);

                        if (!_abortCapture && _owner.EncodingSaved != null && destinationFileName != null)
                        {
                            _owner.EncodingSaved(_owner, _owner.VideoSource, destinationFileName);
                        }

                        _owner.ReadyToCaptureChanged(_owner, true);
                        _logger.Info("VideoCaptureGMFControl.ReleaseFromBuffer: Capture complete, processing time: " + (DateTime.Now - _captureStartedTime));
                        // Buffering paused for this capture is restarted, which also resets the
                        // ready and abort flags and restarts the 3 s ready countdown.
                        if (_bufferingPausedForCapture)
                        {
                            _bufferingPausedForCapture = false;
                            StartBuffering();
                        }
                        _abortCapture = false;

                    }
                    catch (Exception e)
                    {
                        _logger.Error("VideoCaptureGMFControl.ReleaseFromBuffer: Failed to release frames from buffer: " + e);
                        // Any failure in building, bridging or delivery is reported and destroys
                        // both graphs; the finally clears IsCapturing on both paths.
                        _owner._error(new VideoError(e));
                        Destroy();
                    }
                    finally
                    {
                        IsCapturing = false;
                    }
                }
            }

            private void GetFramesAndDeliver(TimeSpan timeStart, TimeSpan timeEnd)
            {
                var hr = 0;
                var bridge = (IBufferTrigger)_gmfGraphSource.SinkFilter;
                try
                {
                    // Start of the source graph's time base, used to turn the absolute trigger
                    // times into buffer offsets.
                    var bufferStart = TimeSpan.FromTicks(_gmfGraphSource.StartTime);
                    // get buffer size and free size(now)
                    int freeSize = 0;
                    int buffSize = 0;
                    hr = bridge.GetBufferSize(ref freeSize, ref buffSize);
                    DsError.ThrowExceptionForHR(hr);
                    _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Buffer size: {1}/{0}", freeSize, buffSize);
                    long tS;
                    long tE;
                    hr = bridge.GetBufferTimes(out tS, out tE);
                    DsError.ThrowExceptionForHR(hr);
                    // Example: StartTime 10 s, timeStart 25 s, timeEnd 30 s, SyncCorrection 0.2 s
                    // give triggerStart 15.2 s, triggerEnd 20.2 s and duration 5 s.
                    var triggerStart = timeStart - bufferStart + SyncCorrection;
                    var triggerEnd = timeEnd - bufferStart + SyncCorrection;
                    var triggerDuration = timeEnd - timeStart;
                    _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Video trigger start/end: {0} {1}, total: {2}",
                                 triggerStart, triggerEnd, triggerDuration);

                    var bufferStartT = TimeSpan.FromTicks(tS) - SyncCorrection;
                    var bufferEndT = TimeSpan.FromTicks(tE) - SyncCorrection;
                    var bufferTotalT = bufferEndT - bufferStartT;
                    _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Video buffer  start/end: {0} {1}, total: {2}",
                                 bufferStartT, bufferEndT, bufferTotalT);

                    // Handle cases where conditions aren't suitable for capture
                    if (bufferTotalT < TimeExtensions.s(5) && bufferTotalT > TimeSpan.Zero)
                    {
                        // Try to wait while the buffer fills
                        _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Sleeping for {0} to let buffer fill to 5s duration", bufferEndT - bufferStartT);
                        // With a buffer shorter than 5 s, e.g. 2 s, it sleeps for that same span
                        // and then goes on without checking the trigger span against the buffer.
                        Thread.Sleep(bufferEndT - bufferStartT);
                    }
                    else
                    {
                        // check the trigger span is in the video buffer
                        if (triggerStart < bufferStartT)
                        {
                            // Frames before the buffer's oldest time are gone, so the capture
                            // fails instead of writing a clip with its start missing.
                            throw new VideoException($"VideoCaptureGMFControl.GetFramesAndDeliver: Triggered too early, buffer is missing {bufferStartT - triggerStart} time at start");
                        }

                        // Example: buffer ends at 19 s and triggerEnd is 20.2 s, so the thread
                        // sleeps 1.2 s for the end of the span to arrive.
                        if (bufferEndT < triggerEnd)
                        {
                            _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Sleeping for {0} to let end of buffer fill",
                                         triggerEnd - bufferEndT);
                            Thread.Sleep(triggerEnd - bufferEndT);
                        }
                    }

                    // Pausing stops new frames entering the buffer while it is read; the flag
                    // makes ReleaseFromBuffer resume buffering afterwards.
                    PauseBuffering();
                    _bufferingPausedForCapture = true;
                    _owner.EncodingStarting(_owner);
                    // Prioritized sources encode above normal priority, all others below normal.
                    if (_owner.Prioritized)
                    {
                        _logger.Info("VideoCaptureGMFControl.GetFramesAndDeliver: Increasing Thread Priority for " +
                                        _owner.VideoSource.Name);
                        Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                    }
                    else
                    {
                        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    }
                    // From here until delivery ends, AbortCapture can take effect.
                    _canAbortCapture = true;
                    var releaseFromBufferPosition = false;
                    var delivered = 0;
                    var numFrames = 0;
                    // The filter-driven path hands the span to the sink and reports progress
                    // through this object's Progress callback.
                    if (releaseFromBufferPosition)
                    {

                        // This is the part that dumps frames from the video buffer.
                        hr = bridge.ReleaseFromBufferPosition(triggerStart.Ticks, triggerEnd.Ticks, out delivered, out numFrames, this);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    else
                    {
                        // Pulls the span's frames from the sink and delivers them one by one,
                        // returning how many were pulled.
                        numFrames = ManualBufferFramesRelease(bridge, triggerStart, triggerEnd, numFrames, out delivered);
                    }

                    if (_abortCapture)
                    {
                        _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Aborted capture after {0}/{1} frames delivered",
                                     delivered, numFrames);
                    }
                    else
                    {
                        _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Delivered all {0} frames", numFrames);
                    }
                    // Set back before returning, so aborts are refused during teardown.
                    _canAbortCapture = false;
                }
                catch (Exception ex)
                {
                    _logger.Error("VideoCaptureGMFControl.GetFramesAndDeliver: Error : " + ex);
                    // Rethrown so ReleaseFromBuffer's catch reports the error and destroys the
                    // graphs.
                    throw;
                }

                // Returns the thread to normal priority after a successful delivery.
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }

            /// <summary>
            /// Progress callback used by the filter's own release: returns 1 once an abort is
            /// requested and 0 otherwise, posting the percentage to the owner's thread.
            /// </summary>
            public int Progress(double percent)
            {
                if (_abortCapture)
                {
                    return 1;
                }
                _owner.BeginInvoke(_owner.EncodingProgress, _owner, percent);
                return 0;
            }

            /// <summary>
            /// Fetches at most 1000 frames of the trigger span, rebases their times to start at
            /// zero and delivers them through the sink.
            /// </summary>
            private int ManualBufferFramesRelease(IBufferTrigger gmfSinkFilter, TimeSpan triggerStart, TimeSpan triggerEnd, int numFrames,
                                                       out int delivered)
            {
                numFrames = 1000;
                var frames = new IMediaSample[numFrames];
                
                // numFrames goes in as the array capacity and comes back as the count actually
                // filled, which bounds the loop below.
                var hr = gmfSinkFilter.GetBufferFrames(triggerStart.Ticks, triggerEnd.Ticks, frames, ref numFrames);
                DsError.ThrowExceptionForHR(hr);
                _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Got {0} frames from ring buffer", numFrames);

                // We shift all frames back to zero start
                long bufferOffset = 0;
                // End time of the first frame; read only because GetTime returns both values.
                long bufferEndOffsetT = 0;
                var frameIdx = 0;
                delivered = 0;

                // Every fetched frame is released in the finally, including those skipped after an
                // abort.
                for (frameIdx = 0; frameIdx < numFrames; frameIdx++)
                {
                    // while we release these in options, interop doesn't do a great job of releasing IMediaSample so we force it below
                    var frame = frames[frameIdx];
                    try
                    {
                        // check if we want to abort frame capture
                        if (!_abortCapture)
                        {
                            // get the new starting offset/end so we can find the frame length
                            if (frameIdx == 0)
                            {
                                // The first frame's start becomes the offset subtracted from every
                                // frame.
                                frame.GetTime(out bufferOffset, out bufferEndOffsetT);
                            }

                            long frameStart;
                            long frameEnd;
                            hr = frame.GetTime(out frameStart, out frameEnd);
                            DsError.ThrowExceptionForHR(hr);
                            _logger.DebugFormat("VideoCaptureGMFControl.GetFramesAndDeliver: Got frame times: {0}/{1}", frameStart, frameEnd);

                            // Example: frames starting at 1,000,000 and 1,400,000 ticks become 0
                            // and 400,000, so the file starts at time zero.
                            hr = frame.SetTime(frameStart - bufferOffset, frameEnd - bufferOffset);
                            DsError.ThrowExceptionForHR(hr);
                            hr = gmfSinkFilter.DeliverBufferFrame(frame);
                            DsError.ThrowExceptionForHR(hr);
                            delivered++;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing frame is logged and skipped; later frames are still delivered.
                        _logger.Error("VideoCaptureGMFControl.GetFramesAndDeliver: Failed to deliver frame: " + e);
                    }
                    finally
                    {
                        // FREO EVERY FRAME
                        Marshal.Release(Marshal.GetIUnknownForObject(frame));
                        // GetIUnknownForObject adds a reference that Marshal.Release removes; the
                        // frame's runtime wrapper is then released through ComUtils.
                        ComUtils.FinalReleaseComObject(ref frame);
                    }
                    // Example: with 250 frames, progress goes 0/250 up to 249/250, just under 1.0;
                    // with zero frames the loop does not run.
                    _owner.EncodingProgress(_owner, (double)frameIdx / numFrames);
                }
                return numFrames;
            }

            /// <summary>
            /// Builds the alert thread, message filters, GMF controller and source graph once;
            /// later calls return until Destroy clears _created.
            /// </summary>
            public void Create()
            {
                if (_created)
                {
                    return;
                }
                _logger.Info("VideoCaptureGMFControl.Create");

                // The flag set before Start keeps the new loop running from its first check.
                _readyToCaptureAlertThread = new Thread(ReadyToCaptureAlertThread) {Name = "VideoCaptureGMFControl ReadyToCaptureAlert Timer"};
                _runAlertThread = true;
                _readyToCaptureAlertThread.Start();

                // Both ids go to HandleWindowMessage through the owner's window message filter.
                _owner.AddWindowMessageFilterCallback(GMFMessageConst, HandleWindowMessage);

                _owner.AddWindowMessageFilterCallback(MSG_ENDOFSEGMENT, HandleWindowMessage);

                _gmfController = InstalledFilters.CreateGMFController();

                // The controller gets the owner's window handle and message id, so its
                // notifications arrive as MSG_ENDOFSEGMENT on that window.
                var hr = _gmfController.SetNotify(((IntPtr)_owner.WindowHandle).ToInt32(), MSG_ENDOFSEGMENT);
                DsError.ThrowExceptionForHR(hr);
                // Registers a stream with format type eAny on the controller before any graph is
                // built on it.
                hr = _gmfController.AddStream(0, eFormatType.eAny, 1);
                DsError.ThrowExceptionForHR(hr);

                CreateSourceGraph();
                // Set last, so only a Create that got this far counts as built.
                _created = true;
            }

            /// <summary>
            /// Releases all the resources in the directshow graph
            /// </summary>
            private void Destroy()
            {
                // Works under _syncRoot and returns early if nothing was built, so repeat calls
                // and nested calls from error paths are harmless.
                lock (_syncRoot)
                {
                    if (!_created)
                    {
                        return;
                    }
                    _logger.Info("VideoCaptureGMFControl.Destroy");
                    StopBuffering();

                    // Clearing the flag ends the alert loop, and the thread is then passed to
                    // ThreadHelper.TryWaitThenAbortThread.
                    _runAlertThread = false;
                    ThreadHelper.TryWaitThenAbortThread(_readyToCaptureAlertThread);

                    StopBuffering();

                    _owner.RemoveWindowMessageFilterCallback(GMFMessageConst, HandleWindowMessage);
                    _owner.RemoveWindowMessageFilterCallback(MSG_ENDOFSEGMENT, HandleWindowMessage);

                    // Graphs are unbridged before either is disposed.
                    _gmfController.BridgeGraphs(null, null);

                    DisposeUtils.Dispose(ref _gmfGraphEncoder);
                    if (_gmfGraphSource != null)
                    {
                        // Handlers are removed first so a disposed source cannot raise device
                        // events here.
                        _gmfGraphSource.DeviceFoundAgain -= HandleDeviceFoundAgain;
                        _gmfGraphSource.DeviceLost -= HandleDeviceLost;
                        DisposeUtils.Dispose(ref _gmfGraphSource);
                    }

                    Marshal.ReleaseComObject(_gmfController);
                    ComUtils.FinalReleaseComObject(ref _gmfController);

                    GC.Collect();

                    // With _created false, the next Create or StartBuffering builds everything
                    // anew.
                    _created = false;
                    IsBuffering = false;
                    IsCapturing = false;
                }
            }

            private void CreateSourceGraph()
            {
                // Subscribes to device events and attaches every stored preview endpoint to the
                // new graph.
                _gmfGraphSource = new DSGraphCaptureGMFSource(_owner, _owner, _gmfController, _owner.VideoSource, _owner._clock);
                _gmfGraphSource.DeviceFoundAgain += HandleDeviceFoundAgain;
                _gmfGraphSource.DeviceLost += HandleDeviceLost;
                foreach (var window in _videoWindowsBuffer)
                {
                    _gmfGraphSource.AddVideoWindow(window);
                }
            }

            /// <summary>
            /// Device loss while not buffering is ignored; while buffering the graphs are destroyed
            /// before the owner's DeviceLost event.
            /// </summary>
            private void HandleDeviceLost(IVideoSource sourceDevice)
            {
                if (!IsBuffering)
                {
                    return;
                }
                _cameraLost = true;
                Destroy();
                _owner.DeviceLost(sourceDevice);
            }

            /// <summary>
            /// Clears the lost flag so StartCapture and the alert loop work again, then raises the
            /// owner's event.
            /// </summary>
            private void HandleDeviceFoundAgain(IVideoSource sourceDevice)
            {
                if (!IsBuffering)
                {
                    return;
                }
                _cameraLost = false;
                _owner.DeviceFoundAgain(sourceDevice);
            }

            /// <summary>
            /// Disposes any leftover encoder and builds a new one on the source graph's sink
            /// filter, writing to DestinationFileName.
            /// </summary>
            private void CreateRenderGraph()
            {
                DisposeUtils.Dispose(ref _gmfGraphEncoder);
                _gmfGraphEncoder = new DSGraphCaptureGMFEncoder(_owner, _owner, _gmfController, _gmfGraphSource.SinkFilter, _owner._clock)
                    {
                        DestinationFileName = DestinationFileName
                    };
                // A generated name is used once and then cleared, so it does not carry over to the
                // next capture.
                if (_generatedFileName)
                {
                    _generatedFileName = false;
                    DestinationFileName = null;
                }
                if (_videoWindowCapture != null)
                {
                    _gmfGraphEncoder.AddVideoWindow(_videoWindowCapture);
                }
            }

            /// <summary>
            /// Progress messages are forwarded to EncodingProgress; end-of-segment is only logged,
            /// and other ids are ignored.
            /// </summary>
            private void HandleWindowMessage(Message m)
            {
                switch (m.Msg)
                {
                    case GMFMessageConst:
                        // Example: WParam 50 and LParam 200 give progress 0.25.
                        var progress = ((double)((IntPtr)m.WParam).ToInt32() / m.LParam.ToInt32());
                        _logger.InfoFormat("VideoCaptureGMFControl: Release progress: {0}", progress);
                        _owner.EncodingProgress(_owner, progress);
                        break;
                    case MSG_ENDOFSEGMENT:
                        _logger.Info("VideoCaptureGMFControl: EndOfSegment");
                        break;
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void SetVideoElementBuffering(IVideoEndpoint videoElement)
            {
                // Duplicates are ignored; a new endpoint is stored so later rebuilt source graphs
                // get it as well.
                if (!_videoWindowsBuffer.Contains(videoElement))
                {
                    _videoWindowsBuffer.Add(videoElement);
                    if (_gmfGraphSource != null)
                    {
                        // Each stored endpoint, not only the new one, is passed to the running
                        // source graph.
                        foreach (var window in _videoWindowsBuffer)
                        {
                            _gmfGraphSource.AddVideoWindow(window);
                        }
                    }
                }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Dispatcher)]
            public void SetVideoElementEncoding(IVideoEndpoint videoElement)
            {
                // Stored for future encoders and attached right away if an encoder exists now.
                _videoWindowCapture = videoElement;
                if (_gmfGraphEncoder != null)
                {
                    _gmfGraphEncoder.AddVideoWindow(videoElement);
                }
            }
        }
    }
}
