/*
 * Drives a streamer subclass through open, start, stop, close and dispose, writing each overridden
 * hardware step into Steps and each state pushed through CurrentState into a list, then checks
 * both sequences. The buffer pool handed to StartAsync is wrapped by Ref.Own around a pool that
 * flags its own Dispose, so a test can tell whether the base class released it (start refused
 * while Closed) or left it to HandleStartAsync (start runs). The clock and timer factories throw
 * if used, so the lifecycle calls shown must get by without creating a clock or timer.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core.Video
{
    /// <summary>
    /// The camera streamer's Closed / Open / Started cycle and who releases the buffer pool handed
    /// to StartAsync.
    /// </summary>
    public sealed class VideoStreamerLifecycleTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this runs before every test,
        /// not once.
        /// </summary>
        public VideoStreamerLifecycleTests()
        {
            // The streamer logs through the Video logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// Reports the hardware as initialized with no error or warning, and Initialize always
        /// succeeds.
        /// </summary>
        private sealed class ReadyInitializer : ReactiveObject, IHardwareSystemInitializer
        {
            public string? Error => null;
            public string? Warning => null;
            public bool Initialized => true;
            public bool Initialize() => true;
        }

        /// <summary>
        /// Serves as both the clock factory and the timer factory passed to the base constructor;
        /// both resolutions are 1 ms, and any attempt to create a clock or timer throws
        /// NotSupportedException, so a lifecycle call that needed one would fail the test.
        /// </summary>
        private sealed class NoClocks : IPrecisionClockFactory, IPrecisionTimerFactory
        {
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => throw new NotSupportedException();
            public IPrecisionTimerObs Create(TimeSpan period) => throw new NotSupportedException();
            public void Dispose() { }
        }

        /// <summary>A buffer pool that only records whether it was released.</summary>
        private sealed class RecordingPool : IVideoBufferPool
        {
            /// <summary>
            /// Set only by Dispose; the tests read it to learn whether the Ref handed to StartAsync
            /// was released.
            /// </summary>
            public bool Disposed { get; private set; }
            /// <summary>
            /// The observables, the ring-buffer interval and Stop all throw, so a test passes only
            /// if the streamer leaves them untouched.
            /// </summary>
            public IObservable<TimeSpan> AverageTimePerFrame => throw new NotSupportedException();
            public IReadOnlyList<MelraLin.Video.Core.IVideoSink> Sinks { get; set; } = [];
            public IObservable<int> NumFramesDropped => throw new NotSupportedException();
            public IObservable<int> NumFramesReceived => throw new NotSupportedException();
            public void FrameDropped(Ref<MelraLin.Video.Core.IVideoFrame> videoFrame) { }
            public void FrameReceived(Ref<MelraLin.Video.Core.IVideoFrame> videoFrame, bool canDelayCopy) { }
            public void FramesDropped(uint num) { }
            public TimeInterval GetRingBufferTimeInterval() => throw new NotSupportedException();
            public Task<RefArray<MelraLin.Video.Core.IVideoFrame>> Stop(IStopConfiguration stopConfiguration, CancellationToken ct = default) => throw new NotSupportedException();
            public void Dispose() => Disposed = true;
        }

        /// <summary>A streamer whose hardware steps only write down that they ran.</summary>
        private sealed class RecordingStreamer(IHardwareSystemInitializer initializer)
            : VideoStreamerBase(new VideoSourceIdentifier("cam1", VideoSourceTypeEnum.File), initializer, new NoClocks(), new NoClocks(), false)
        {
            /// <summary>
            /// Step names in the order they ran: "open", "start", "stop", "close".
            /// </summary>
            public List<string> Steps { get; } = [];
            /// <summary>
            /// When set, HandleStartAsync still records "start" but returns a task faulted with
            /// this exception.
            /// </summary>
            public Exception? StartFailure { get; set; }

            /// <summary>
            /// Clock and CreateVideoBufferPool throw, so a lifecycle call that reached them would
            /// fail the test.
            /// </summary>
            public override IPrecisionClock Clock => throw new NotSupportedException();
            public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength) => throw new NotSupportedException();
            public override IVideoSourceConfigurator GetConfig() => null!;
            public override MelraLin.Collect.Core.Video.VideoStreamerStatistics? GetStatistics() => null;

            protected override Task HandleOpenAsync(VideoSource videoSource) { Steps.Add("open"); return Task.CompletedTask; }
            protected override Task HandleCloseAsync() { Steps.Add("close"); return Task.CompletedTask; }
            protected override Task HandleStopAsync() { Steps.Add("stop"); return Task.CompletedTask; }

            /// <summary>
            /// Takes the pool Ref but neither disposes nor stores it, so a pool still undisposed
            /// after a start that ran shows the base class handed it on here instead of releasing
            /// it.
            /// </summary>
            protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef)
            {
                Steps.Add("start");
                return StartFailure == null ? Task.CompletedTask : Task.FromException(StartFailure);
            }
        }

        /// <summary>
        /// Subscribes before any call so the list gets every state from the first; the
        /// refused-start test expects exactly [Closed], so the current state is delivered on
        /// subscribe. The lock guards the list in case states arrive on another thread.
        /// </summary>
        private static (RecordingStreamer Streamer, List<StreamerState> States) NewStreamer()
        {
            var streamer = new RecordingStreamer(new ReadyInitializer());
            var states = new List<StreamerState>();
            streamer.CurrentState.Subscribe(s => { lock (states) states.Add(s); });
            return (streamer, states);
        }

        [Fact]
        public async Task A_streamer_opens_starts_stops_and_closes_reporting_every_step()
        {
            var (streamer, states) = NewStreamer();

            // Null works as the video source because the recording HandleOpenAsync never reads it.
            await streamer.OpenAsync(null!);
            await streamer.StartAsync(TimeSpan.FromSeconds(2), Ref<IVideoBufferPool>.Own(new RecordingPool()));
            await streamer.StopAsync();
            await streamer.CloseAsync();

            Assert.Equal(["open", "start", "stop", "close"], streamer.Steps);
            // Stopping leads back to Open, not Closed; only the close step returns to Closed.
            Assert.Equal(
                [StreamerState.Closed, StreamerState.Opening, StreamerState.Open, StreamerState.Starting, StreamerState.Started,
                 StreamerState.Stopping, StreamerState.Open, StreamerState.Closing, StreamerState.Closed],
                states);
        }

        [Fact]
        public async Task A_start_the_streamer_refuses_releases_the_buffer_pool_it_was_given()
        {
            var (streamer, states) = NewStreamer();
            var pool = new RecordingPool();

            // Start is not permitted while Closed.
            await streamer.StartAsync(TimeSpan.FromSeconds(2), Ref<IVideoBufferPool>.Own(pool));

            // The refused start must still dispose the Ref it was given; Ref.Own passed ownership
            // of the pool into StartAsync.
            Assert.True(pool.Disposed);
            Assert.Empty(streamer.Steps);
            // A refused start emits no Starting state and runs no hardware step.
            Assert.Equal([StreamerState.Closed], states);
        }

        [Fact]
        public async Task A_start_that_runs_leaves_the_buffer_pool_to_the_start_step()
        {
            var (streamer, _) = NewStreamer();
            var pool = new RecordingPool();
            await streamer.OpenAsync(null!);

            await streamer.StartAsync(TimeSpan.FromSeconds(2), Ref<IVideoBufferPool>.Own(pool));

            // The recording HandleStartAsync never releases the pool, so this shows the base class
            // did not release it on a start that ran.
            Assert.False(pool.Disposed);
        }

        [Fact]
        public async Task A_failed_first_start_reports_open_again()
        {
            var (streamer, states) = NewStreamer();
            await streamer.OpenAsync(null!);
            // Set after OpenAsync so only the start step fails.
            streamer.StartFailure = new InvalidOperationException("no frames");

            await Assert.ThrowsAsync<InvalidOperationException>(
                () => streamer.StartAsync(TimeSpan.FromSeconds(2), Ref<IVideoBufferPool>.Own(new RecordingPool())));

            // After the faulted start the streamer falls back to Open, the state it held before
            // Starting, while the exception still reaches the caller.
            Assert.Equal(StreamerState.Open, states[^1]);
            Assert.DoesNotContain(StreamerState.Started, states);
        }

        [Fact]
        public async Task Disposing_a_started_streamer_stops_it_before_closing_it()
        {
            var (streamer, states) = NewStreamer();
            await streamer.OpenAsync(null!);
            await streamer.StartAsync(TimeSpan.FromSeconds(2), Ref<IVideoBufferPool>.Own(new RecordingPool()));

            // Dispose is synchronous, yet the checks right after it show stop and close both ran,
            // in that order, before it returned.
            streamer.Dispose();

            Assert.Equal(["open", "start", "stop", "close"], streamer.Steps);
            Assert.Equal(StreamerState.Closed, states[^1]);
        }
    }
}
