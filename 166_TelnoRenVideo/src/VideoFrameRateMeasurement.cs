/*
 * Derives frame counts and frame rates for the capture worker from whichever start scope was
 * published last. Each stream switches to the current scope's buffer sink or polled statistics and
 * falls back to 0 or null when the scope or sink is null. When the deinterlace filter outputs
 * fields, both rates are doubled.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Capture;

namespace TelnoRen.Video
{
    public class VideoFrameRateMeasurement : ReactiveObject, IVideoFrameRateMeasurement
    {
        public VideoFrameRateMeasurement(
            IVideoCaptureWorker worker,
            ISchedulers schedulers,
            VideoSource videoSource,
            IObservable<IVideoCaptureWorkerStartScope> workerStartScope)
        {
            if (videoSource == null)
                throw new ArgumentNullException("videoSource");
            if (workerStartScope == null)
                throw new ArgumentNullException("workerStartScope");

            // Chosen once at construction, so a later change to the deinterlace mode does not
            // affect these streams.
            var frameRateMultiplier = 1;
            if (videoSource.ImageSettingsTransforms.DeinterlaceFilter.OutputMode ==
                VideoDeinterlaceOutputModeEnum.Field)
                frameRateMultiplier = 2;

            // Switch drops the previous scope's counters when a new scope arrives; a null scope or
            // sink yields a single 0.
            FramesDropped = workerStartScope
                .Select(v => v?.BufferSink?.NumFramesDropped ?? Observable.Return(0))
                .Switch();
            FramesReceived = workerStartScope
                .Select(v => v?.BufferSink?.NumFramesReceived ?? Observable.Return(0))
                .Switch();

            // Turns the average frame interval into frames per second, e.g. 40 ms gives 1 / 0.04 =
            // 25; a zero interval maps to 0 instead of infinity, and a missing sink yields null.
            var fpsReceived = workerStartScope
                .Select(v => v?.BufferSink?.AverageTimePerFrame)
                .Select(x => x == null ? Observable.Return(default(double?)) : x.Select(v =>
                                                                                            {
                                                                                                var secs = v;
                                                                                                return (double?)(secs == TimeSpan.Zero ? 0 : 1 / secs.TotalSeconds);
                                                                                            }))
                .Switch();

            // A null rate stays null after scaling, and in field mode 25 becomes 50.
            FramesPerSecondReceived = fpsReceived.Select(v => frameRateMultiplier * v);

            // While a scope is set, the streamer's statistics are polled at once and then every
            // 500 ms on the default scheduler, with retries using a delay of t times 50 ms;
            // remaining errors are logged and replaced by one null.
            var fpsReported = workerStartScope
                .Select(v =>
                        v != null ?
                        Observable.Timer(0.ms(), 500.ms(), schedulers.Default)
                        .Select(_ => worker.Streamer.GetStatistics()?.FrameRate)
                        .RetryWithBackoffStrategy(
                            3,
                            t => (t * 50).ms(),
                            null)
                        .Catch<double?, Exception>(e =>
                        {
                            Log.Video.Error(e);
                            return Observable.Return(default(double?));
                        }) :
                        Observable.Return(default(double?)))
                .Switch();

            // Scaled in the same way as the received rate, so the two rates can be compared
            // directly.
            FramesPerSecondDevice = fpsReported.Select(v => frameRateMultiplier * v);
        }

        public IObservable<int> FramesDropped { get; }
        public IObservable<double?> FramesPerSecondDevice { get; }
        public IObservable<double?> FramesPerSecondReceived { get; }
        public IObservable<int> FramesReceived { get; }
    }
}
