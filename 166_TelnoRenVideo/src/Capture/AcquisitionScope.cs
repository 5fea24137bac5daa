/*
 * Wraps one running capture of a video source: StartStreamerAndCreateAsync builds a sink pool,
 * starts the streamer into it and hands a shared pool reference to a new scope. Callers can read
 * the buffered interval and then call StopWhenIntervalFullAsync once a trigger interval is known.
 * That call waits until the pool holds the interval, stops the streamer, and returns the frames.
 * Times cross the boundary in caller time and are moved into camera time by adding
 * _syncCorrection, and back by subtracting it. _syncRoot guards _isDisposed and the taking of new
 * pool references, so Dispose cannot release the pool while a stop is being set up.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Capture
{
    /// <summary>
    /// Container for a capture instantiation of a video source<br/>
    /// Holds the video buffer containing the video ring buffer for the supported video source<br/>
    /// Thread-safe for any single operation (buffer can be accessed multiple times simultaneously)<para/>
    /// This object itself must be disposed
    /// </summary>
    public class AcquisitionScope : IVideoCaptureWorkerStartScope
    {
        private readonly TimeSpan _bufferDuration;

        private readonly IVideoSourceStreamer _streamer;

        private readonly TimeSpan _syncCorrection;

        private readonly long _instanceNumber;

        private readonly VideoSource _videoSource;

        private readonly IRef<IVideoSinkPool> _sinkRef;

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Set once by Dispose and never cleared; after that BufferSink returns null and
        /// StopWhenIntervalFullAsync throws ObjectDisposedException.
        /// </summary>
        private bool _isDisposed;

        public AcquisitionScope(
            VideoSource videoSource,
            IRef<IVideoSinkPool> sinkRef,
            IVideoSourceStreamer streamer,
            TimeSpan bufferDuration,
            TimeSpan syncCorrection,
            long instanceNumber
        )
        {
            _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));

            _sinkRef = sinkRef;
            _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
            _bufferDuration = bufferDuration;
            _syncCorrection = syncCorrection;
            _instanceNumber = instanceNumber;
        }

        public IVideoSinkPool BufferSink
        {
            get
            {
                // Reads the disposed flag and the pool under the same lock that Dispose holds, so
                // a caller gets either the live pool or null.
                lock (_syncRoot)
                {
                    if (_isDisposed)
                        return null;
                    return _sinkRef.Value;
                }
            }
        }

        public static async Task<AcquisitionScope> StartStreamerAndCreateAsync(
            VideoSource videoSource,
            IMediaSinkConsumer sinkConsumer,
            IVideoSourceStreamer streamer,
            TimeSpan bufferDuration,
            TimeSpan syncCorrection,
            long instanceNumber
        )
        {
            // The pool itself is only configured and shared here: the streamer and the new scope
            // each receive their own Share()d reference, and this local reference is disposed when
            // the method returns.
            using var sinkRef = streamer.CreateVideoSinkPool(bufferDuration);
            sinkRef.Value.Consumer = sinkConsumer;
            await streamer.StartAsync(bufferDuration, sinkRef.Share());
            return new AcquisitionScope(videoSource, sinkRef.Share(), streamer, bufferDuration, syncCorrection, instanceNumber);
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (_isDisposed)
                    return;

                try
                {
                    // Make sure nothing accesses presenter to avoid crashes, MC-1295. Note this does mean background worker will need to stop though.
                    BufferSink.Consumer?.VideoPresenter?.NotifyClear();
                    _sinkRef.Dispose();
                }
                finally
                {
                    // Set in finally so that a throwing presenter or pool still leaves the scope
                    // marked disposed, and a second Dispose returns at once.
                    _isDisposed = true;
                }
            }
        }

        /// <inheritdoc />
        public TimeInterval GetAvailableDataInterval()
        {
            var bufferSink = BufferSink;
            if (bufferSink is null)
                return default;
            // Converts the ring buffer's camera-time interval to caller time; with a 40 ms
            // correction, a buffer spanning 10.00–12.00 s is reported as 9.96–11.96 s. A disposed
            // scope yields the default interval.
            return bufferSink.GetRingBufferTimeInterval().Shift(-_syncCorrection);
        }

        /// <summary>
        /// Counts calls in progress; incremented under the lock and decremented in the finally of
        /// every call, so a second overlapping call sees a value above 1.
        /// </summary>
        private int _stopWhenIntervalFullReentrancyCount;

        /// <summary>
        /// Cancellation does not entail discarding, instead the token signifies the maximum duration to allow from this moment on for the trigger to receive
        /// <see cref="captureInterval"/>
        /// </summary>
        public async Task<IVideoFramesForInterval> StopWhenIntervalFullAsync(
            TimeInterval captureInterval,
            CancellationToken cancellationToken = default
        )
        {
            try
            {
                IRef<IVideoSinkPool> videoSinkPool;
                lock (_syncRoot)
                {
                    if (_isDisposed) throw new ObjectDisposedException(nameof(AcquisitionScope));
                    var rev = Interlocked.Increment(ref _stopWhenIntervalFullReentrancyCount);
                    if (rev > 1)
                    {
                        throw new InvalidOperationException(
                            "StopWhenIntervalFullAsync: reentrant call"
                        );
                    }

                    // Converted to camera time here; the internal method queries the pool, computes
                    // the timeout and checks history in this frame, and the logged values are in it
                    // too.
                    captureInterval = captureInterval.Shift(+_syncCorrection);
                    Log.Video.Debug(
                        $"{_instanceNumber} {_videoSource.Name} Video trigger start/end: {captureInterval.Start} {captureInterval.End} duration: {captureInterval.Duration}"
                    );
                    cancellationToken.ThrowIfCancellationRequested();
                    // The pool reference is taken under the lock so Dispose cannot release the
                    // pool between the disposed check and this point; the internal method takes
                    // ownership and disposes it.
                    videoSinkPool = _sinkRef.Share();
                }

                return await StopWhenIntervalFullInternalAsync(captureInterval, cancellationToken, videoSinkPool);
            }
            finally
            {
                Interlocked.Decrement(ref _stopWhenIntervalFullReentrancyCount);
            }
        }

        private async Task<IVideoFramesForInterval> StopWhenIntervalFullInternalAsync(
            TimeInterval captureInterval,
            CancellationToken cancellationToken,
            IRef<IVideoSinkPool> videoSinkPool
        )
        {
            // Disposes the shared pool reference passed in by the caller on every path out,
            // including exceptions.
            using (videoSinkPool)
            {
                try
                {
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                    cts.Token.ThrowIfCancellationRequested();

                    //normally this would always be a positive number and not much above 0, but this might be negative
                    //since video might be started after the trigger
                    var clockTime = _streamer.Clock.GetTimeSpan();
                    // Time still to wait for the trigger's end, never below zero: with the end at
                    // 5.2 s and the clock at 5.0 s it is 0.2 s; if the clock has already passed
                    // the end it is 0.
                    var timeToEndTrigger = (captureInterval.End - clockTime).Clamp(0.s(), TimeSpan.MaxValue);
                    var videoBufferLength = _bufferDuration;
                    //this should never happen
                    if (timeToEndTrigger > videoBufferLength)
                    {
                        // Thrown before the inner try, so it is not a VideoCaptureWorkerException;
                        // the general catch below wraps it as InternalCapturingError.
                        throw new ArgumentException("Trigger interval is much bigger than buffering duration")
                            .AddVar(() => timeToEndTrigger)
                            .AddVar(() => videoBufferLength);
                    }

                    //buffer is just LiveSourceOffset behind the camera at max
                    try
                    {
                        try
                        {
                            // The timeout allows 500 ms beyond the trigger's end; with 0.2 s left
                            // the wait is limited to 0.7 s, and with the end already past it is
                            // 0.5 s.
                            var doResult = await videoSinkPool.Value.StopWhenHasInterval(captureInterval, cts.Token)
                                .WithTimeout(timeToEndTrigger + 500.ms(), cts);

                            if (!doResult.Any())
                            {
                                throw new VideoCaptureWorkerException(
                                    VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.ContentionFreeBeforeFrames,
                                    _videoSource,
                                    _instanceNumber
                                );
                            }

                            // Each pool frame is cloned back into caller time with
                            // -_syncCorrection and owned by the result, and its pool reference is
                            // disposed inside the Select as the list is built.
                            return new VideoFramesForInterval(
                                doResult
                                    .Select(v =>
                                    {
                                        using (v)
                                            return v.Value.Clone(-_syncCorrection).Own();
                                    }).ToList(),
                                _videoSource
                            );
                        }
                        catch (TimeoutException ex)
                        {
                            var bufferInterval = videoSinkPool.Value.GetRingBufferTimeInterval();
                            // Separates two timeout causes: if the interval starts before the
                            // oldest buffered time, the frames can never arrive; with buffer start
                            // 10.0 s and capture start 9.7 s, missingTime is 0.3 s. Otherwise the
                            // frames simply did not come in time.
                            if (captureInterval.Start < bufferInterval.Start)
                            {
                                var missingTime = bufferInterval.Start - captureInterval.Start;
                                throw new VideoCaptureWorkerException(
                                        VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.NotEnoughHistoryInBufferToFillInterval,
                                        _videoSource,
                                        _instanceNumber
                                    )
                                    .AddVar(() => missingTime)
                                    .AddVar(() => bufferInterval)
                                    .AddVar(() => captureInterval);
                            }

                            throw new VideoCaptureWorkerException(
                                VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.TimeoutWaitingForFrames,
                                ex, _videoSource, _instanceNumber
                            );
                        }
                    }
                    finally
                    {
                        // Once the wait has begun the streamer is stopped on success, timeout,
                        // empty result or any other failure, so a scope serves a single stop.
                        await _streamer.StopAsync();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and already-typed capture exceptions pass through unchanged;
                    // only the remaining exceptions are wrapped below.
                    throw;
                }
                catch (VideoCaptureWorkerException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new VideoCaptureWorkerException(
                        VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.InternalCapturingError,
                        ex, _videoSource, _instanceNumber
                    );
                }
            }
        }
    }
}
