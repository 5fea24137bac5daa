/*
 * Tests MediaPlaybackService against a factory that records every entry it creates, so each test
 * can read an entry's index, loaded, disposed, sinks and enabled state after calling the service.
 * Each recorded entry adds its own 2 s time line with a 40 ms step to the group it is given, and
 * removes it on Dispose. The root group's children, duration and resolution therefore show which
 * videos and data placeholders are still open. The clock and timer objects the factory hands out
 * are inert: time stays at zero and no tick ever fires. Every check reads state right after the
 * synchronous calls.
 */
using System.Reactive;
using System.Reactive.Disposables;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.Video.Playback
{
    /// <summary>
    /// The entries MediaPlaybackService keeps on its service's time line: videos per position index, data
    /// placeholders, sinks kept per index and the enabled flags of service and source. Video entries come from a
    /// factory whose entries, like the real ones, add their time line to the group and take it out on dispose.
    /// </summary>
    public sealed class MediaPlaybackServiceTests
    {
        public MediaPlaybackServiceTests()
        {
            // The service logs opened videos through the Video logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        /// <summary>
        /// Construction adds the time line to the group and Dispose removes it, so a video's time
        /// line is in RootGroup.Children for as long as the entry is alive.
        /// </summary>
        private sealed class Entry : IMediaEntry
        {
            private readonly ITimeLineGroup _group;

            public Entry(int index, ITimeLineGroup group, IReadOnlyList<IVideoSink> sinks)
            {
                Index = index;
                _group = group;
                Sinks = sinks;
                // A fixed 2 s length at a 40 ms step. Longer, finer data (5 s at 10 ms) must win
                // the group's duration and resolution, while a video alone gives the 2000 ms
                // checked after the second SetSources.
                TimeLine = new MelraLin.TimeLine.TimeLine($"video {index}") { Duration = Ms(2000), Resolution = Ms(40) };
                group.Add(TimeLine);
            }

            public int Index { get; }
            public bool Loaded { get; private set; }
            public bool Disposed { get; private set; }
            public IReadOnlyList<IVideoSink> Sinks { get; set; }
            public MelraLin.TimeLine.TimeLine TimeLine { get; }
            public bool Enabled { get; set; }
            /// <summary>
            /// Ignores progress and cancellation and only records the call, so Loaded shows whether
            /// the service loaded the entry.
            /// </summary>
            public void Load(IProgress<double> progress, CancellationToken cancellationToken) => Loaded = true;

            public void Dispose()
            {
                Disposed = true;
                // Removing the time line is what lets RemoveSource and CloseAll show up as a
                // smaller Children count.
                _group.Remove(TimeLine);
            }
        }

        private sealed class Factory : IVideoMediaEntryFactory
        {
            /// <summary>
            /// Kept in creation order; tests pick entries by position in this list, not by index.
            /// </summary>
            public readonly List<Entry> Created = new();

            public IMediaEntry Create(int index, FileInfo file, TimeLinePlayer2 player, IVideoPlayerSettings playerSettings, ITimeLineGroup rootGroup, IReadOnlyList<IVideoSink> videoSinks = null)
            {
                // The sinks list is stored as passed, so the sink test sees exactly what the
                // service handed over after filtering.
                var entry = new Entry(index, rootGroup, videoSinks);
                Created.Add(entry);
                return entry;
            }

            public IPrecisionClockFactory CreateClockFactory() => new Clocks();
            public IPrecisionTimerFactory CreateTimerFactory() => new Timers();
        }

        /// <summary>
        /// One object serves as both clock factory and clock, and it always reports zero time.
        /// </summary>
        private sealed class Clocks : IPrecisionClockFactory, IPrecisionClock
        {
            public TimeSpan MinResolution => Ms(1);
            public TimeSpan MaxResolution => Ms(1);
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public IPrecisionClock CreateClock(bool highPrecision) => this;
            public TimeSpan GetTimeSpan() => TimeSpan.Zero;
            public void Dispose() { }
        }

        private sealed class Timers : IPrecisionTimerFactory, IPrecisionTimerObs
        {
            /// <summary>
            /// A stream that never emits, so nothing advances playback while these tests run.
            /// </summary>
            public IObservable<Unit> TickObs => System.Reactive.Linq.Observable.Never<Unit>();
            public bool IsRunning => false;
            public IPrecisionTimerObs Create(TimeSpan period) => this;
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
        }

        private sealed class Sink : IVideoSink
        {
            /// <summary>
            /// Has no presenter and a no-op registration; only the object's identity matters to the
            /// sink test.
            /// </summary>
            public IVideoPresenter VideoPresenter => null;
            public IDisposable RegisterUpdateRequest(Action requestUpdate) => Disposable.Empty;
        }

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with an
        /// empty Created list.
        /// </summary>
        private readonly Factory _factory = new();

        /// <summary>
        /// Builds an array indexed by slot, with length tags.Max() + 1. For example, Videos(1, 3)
        /// gives four slots: slots 1 and 3 hold clip1.mp4 and clip3.mp4, and slots 0 and 2 keep
        /// their default.
        /// </summary>
        private static (int, FileInfo, MelraLin.Collect.Core.Video.IVideoSource)[] Videos(params int[] tags)
        {
            // Slots without a video keep their default (null file), as the take models pass them.
            var sources = new (int, FileInfo, MelraLin.Collect.Core.Video.IVideoSource)[tags.Max() + 1];
            foreach (var tag in tags)
                sources[tag] = (tag, new FileInfo($"clip{tag}.mp4"), null);
            return sources;
        }

        [Fact]
        public void SetSources_opens_and_loads_each_video_and_gives_data_its_length_on_the_time_line()
        {
            using var media = new MediaPlaybackService(_factory, "take");
            var data = new List<(int, TimeSpan, TimeSpan)> { (100, Ms(5000), Ms(10)) };

            media.SetSources(Videos(1, 3), data, true);

            // Entries are made only for filled slots, and in slot order, so slots 0 and 2 produce
            // nothing.
            Assert.Equal(new[] { 1, 3 }, _factory.Created.Select(e => e.Index));
            Assert.All(_factory.Created, e => Assert.True(e.Loaded));
            // Created[1] is slot 3's entry, because slot 1 was created first.
            Assert.Same(_factory.Created[1].TimeLine, media.TryGetTimeLine(3));
            Assert.Null(media.TryGetTimeLine(0));
            // The group runs to the end of the 5 s data; its finest step is the data's 10 ms.
            Assert.Equal(3, media.PlaybackService.RootGroup.Children.Count);
            Assert.Equal((Ms(5000), Ms(10)), (media.PlaybackService.Duration.Value, media.PlaybackService.Resolution.Value));
        }

        [Fact]
        public void Setting_sources_again_closes_everything_opened_before()
        {
            using var media = new MediaPlaybackService(_factory, "take");
            media.SetSources(Videos(0), new List<(int, TimeSpan, TimeSpan)> { (100, Ms(5000), Ms(10)) }, true);
            var first = _factory.Created.Single();

            // The second call passes an empty data list, so the 5 s placeholder must go too.
            // Duration then falls back to the one video's 2 s.
            media.SetSources(Videos(2), new List<(int, TimeSpan, TimeSpan)>(), true);

            Assert.True(first.Disposed);
            Assert.Null(media.TryGetTimeLine(0));
            // Only the new entry's time line remains: neither the old video nor the old data
            // placeholder.
            Assert.Equal(new ITimeLine[] { _factory.Created[1].TimeLine }, media.PlaybackService.RootGroup.Children);
            Assert.Equal(Ms(2000), media.PlaybackService.Duration.Value);
        }

        [Fact]
        public void CloseAll_and_RemoveSource_take_entries_and_placeholders_off_the_time_line()
        {
            using var media = new MediaPlaybackService(_factory, "take");
            media.SetSources(Videos(0, 1), new List<(int, TimeSpan, TimeSpan)> { (100, Ms(5000), Ms(10)) }, true);

            // Removing slot 1 leaves slot 0's time line and the data placeholder, so the count
            // goes from 3 to 2.
            media.RemoveSource(1);
            Assert.True(_factory.Created[1].Disposed);
            Assert.Equal(2, media.PlaybackService.RootGroup.Children.Count);

            // CloseAll also clears data placeholders, which is why the duration drops to zero
            // rather than 5 s.
            media.CloseAll();
            Assert.Empty(media.PlaybackService.RootGroup.Children);
            Assert.Equal(TimeSpan.Zero, media.PlaybackService.Duration.Value);
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void A_video_is_enabled_only_while_both_the_service_and_its_source_are(bool service, bool source, bool expected)
        {
            using var media = new MediaPlaybackService(_factory, "take");
            // The source flag is set before any entry exists at index 0. The service must keep it
            // and apply it when SetSources opens the video there.
            media.SetSourceEnabled(0, source);
            media.SetSources(Videos(0, 1), new List<(int, TimeSpan, TimeSpan)>(), true);

            media.Enabled = service;

            Assert.Equal(expected, _factory.Created[0].Enabled);
            // Slot 1's source flag is never touched, yet its video follows the service flag alone,
            // so an untouched source counts as enabled.
            Assert.Equal(service, _factory.Created[1].Enabled);
            // GetSourceEnabled reports the source's own flag, not the combined one that reaches
            // the entry.
            Assert.Equal(source, media.GetSourceEnabled(0));
            Assert.Equal(service, media.PlaybackService.Enabled);
        }

        [Fact]
        public void Sinks_set_for_an_index_reach_the_video_opened_there_later_without_null_items()
        {
            using var media = new MediaPlaybackService(_factory, "player");
            var sink = new Sink();
            // The sinks are set before any video is open at index 0, and the list includes a null
            // item.
            media.SetSinks(0, new IVideoSink[] { sink, null });

            // Blocks on the task. The recorded entry's Load returns at once, so the entry is
            // loaded by the time the call returns.
            media.SetSourceAsync(0, new FileInfo("clip.mp4"), null).GetAwaiter().GetResult();
            var entry = _factory.Created.Single();
            Assert.True(entry.Loaded);
            // The null item is dropped and only the real sink reaches the entry.
            Assert.Equal(new IVideoSink[] { sink }, entry.Sinks);

            // Clearing sinks later also reaches the already open entry, as null rather than an
            // empty list.
            media.SetSinks(0, null);
            Assert.Null(entry.Sinks);
        }

        [Fact]
        public void SetSourceAsync_with_no_file_closes_the_index()
        {
            using var media = new MediaPlaybackService(_factory, "player");
            media.SetSourceAsync(0, new FileInfo("clip.mp4"), null).GetAwaiter().GetResult();

            // A null file closes the index: the entry is disposed and its time line is no longer
            // returned.
            media.SetSourceAsync(0, null, null).GetAwaiter().GetResult();

            Assert.True(_factory.Created.Single().Disposed);
            Assert.Null(media.TryGetTimeLine(0));
        }
    }
}
