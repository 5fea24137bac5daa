/*
 * Tests PlaybackService with a clock the test sets by hand and a timer whose ticks it fires by
 * hand, so every position is exact. Elapse advances the clock and then fires one tick; the player
 * is expected to move by the elapsed clock time times its rate. Standalone services build their
 * own player from the test's factories. Child services are made over a player and root group the
 * test builds itself, and each child's group is put in that root. The tests then read State,
 * Duration, Resolution and CanPlay through the service's observables.
 */
using System.Reactive;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.Video.Playback
{
    /// <summary>
    /// Play, pause, seek, rate and loop of PlaybackService: a standalone service with its own player, and child
    /// services that share one player and see their own group's local time. Driven by a hand-set clock and
    /// hand-fired timer ticks.
    /// </summary>
    public sealed class PlaybackServiceTests
    {
        /// <summary>
        /// Now is a public field that only the test moves; GetTimeSpan reports it unchanged.
        /// </summary>
        private sealed class ManualClock : IPrecisionClock
        {
            public TimeSpan Now;
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => Now;
            public void Dispose() { }
        }

        /// <summary>
        /// Returns the same clock for every request, so the service and Elapse see one shared time.
        /// </summary>
        private sealed class ManualClockFactory : IPrecisionClockFactory
        {
            public readonly ManualClock Clock = new();
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => Clock;
            public void Dispose() { }
        }

        /// <summary>
        /// The timer is its own tick stream. Start and Stop only set IsRunning and do not gate
        /// Tick, so a tick reaches observers whenever the test calls Tick.
        /// </summary>
        private sealed class ManualTimer : IPrecisionTimerObs, IObservable<Unit>
        {
            private readonly List<IObserver<Unit>> _observers = new();
            public IObservable<Unit> TickObs => this;
            public bool IsDisposed { get; private set; }
            public bool IsRunning { get; private set; }
            public TimeSpan Period { get; init; }
            public void Start() => IsRunning = true;
            public void Stop() => IsRunning = false;
            public void Dispose() => IsDisposed = true;

            public IDisposable Subscribe(IObserver<Unit> observer)
            {
                _observers.Add(observer);
                return new Unsubscriber(() => _observers.Remove(observer));
            }

            public void Tick()
            {
                // Iterates over a copy, so an observer that unsubscribes inside OnNext cannot
                // change the list mid-enumeration.
                foreach (var observer in _observers.ToList())
                    observer.OnNext(Unit.Default);
            }

            private sealed class Unsubscriber(Action dispose) : IDisposable
            {
                public void Dispose() => dispose();
            }
        }

        private sealed class ManualTimerFactory : IPrecisionTimerFactory
        {
            public ManualTimer Timer { get; private set; }
            /// <summary>
            /// Remembers only the last timer created, so Elapse ticks the newest one. Tests that
            /// build a player themselves also take its timer from here.
            /// </summary>
            public IPrecisionTimerObs Create(TimeSpan period) => Timer = new ManualTimer { Period = period };
        }

        private readonly ManualClockFactory _clocks = new();
        private readonly ManualTimerFactory _timers = new();

        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        /// <summary>
        /// The clock moves first and the tick comes second, so the tick sees the new time. Example:
        /// Play at 0, then Elapse(100), gives position 100.
        /// </summary>
        private void Elapse(double ms)
        {
            _clocks.Clock.Now += Ms(ms);
            _timers.Timer.Tick();
        }

        private PlaybackService CreateStandalone(double durationMs)
        {
            // The 40 ms update interval becomes the timer period that the first test checks.
            var service = PlaybackService.CreateStandalone(_clocks, _timers, "test", Ms(40));
            // A single time line whose length sets the group's duration.
            service.RootGroup.Add(new MelraLin.TimeLine.TimeLine { Duration = Ms(durationMs), Resolution = Ms(40) });
            return service;
        }

        [Fact]
        public void A_standalone_service_ticks_at_its_update_interval_and_plays_its_own_group()
        {
            using var service = CreateStandalone(1000);
            Assert.Equal(Ms(40), _timers.Timer.Period);
            Assert.Equal(Ms(1000), service.Duration.Value);

            service.Play();
            Elapse(100);

            // 100 ms after playing from 0, the position is 100 and the state is Start.
            Assert.Equal(new TimeLineState(Ms(100), TimeLinePlayerStateCallbackType.Start), service.State.Value);
            Assert.Equal(Ms(100), service.Observer.State.Value.Pos);
        }

        [Theory]
        [InlineData(1.0, 300)]
        [InlineData(2.0, 400)]
        [InlineData(0.5, 250)]
        public void Playing_moves_by_the_elapsed_time_times_the_players_rate(double rate, double expectedMs)
        {
            using var service = CreateStandalone(1000);
            // The position moves by elapsed time times rate. From 200, 100 ms at rate 2 gives 400,
            // and at rate 0.5 gives 250.
            service.Player.Rate.Value = rate;
            service.Seek(Ms(200));

            service.Play();
            Elapse(100);

            Assert.Equal(Ms(expectedMs), service.State.Value.Pos);
        }

        [Theory]
        [InlineData(true, 200, TimeLinePlayerStateCallbackType.Start)]
        [InlineData(false, 1000, TimeLinePlayerStateCallbackType.Pause)]
        public void Loop_wraps_at_the_end_and_without_it_playback_pauses_there(bool loop, double expectedMs, TimeLinePlayerStateCallbackType expected)
        {
            using var service = CreateStandalone(1000);
            // 900 plus 300 ms passes the 1000 ms end. With looping it wraps to 200 and keeps
            // playing; without it, it stops at 1000 in Pause.
            service.Loop = loop;
            service.Seek(Ms(900));

            service.Play();
            Elapse(300);

            // The service's Loop setting is passed on to its player.
            Assert.Equal(loop, service.Player.Loop);
            Assert.Equal(new TimeLineState(Ms(expectedMs), expected), service.State.Value);
        }

        [Fact]
        public void Pause_holds_the_position_while_the_clock_runs_on()
        {
            using var service = CreateStandalone(1000);
            service.Play();
            Elapse(100);

            service.Pause();
            // The clock runs 500 ms further, but the position stays at 100.
            Elapse(500);

            Assert.Equal(new TimeLineState(Ms(100), TimeLinePlayerStateCallbackType.Pause), service.State.Value);
        }

        [Fact]
        public void A_disabled_service_keeps_its_last_state_until_enabled_again()
        {
            using var service = CreateStandalone(1000);
            service.Seek(Ms(100));

            service.Enabled = false;
            // A seek while disabled is not published to State.
            service.Seek(Ms(600));
            Assert.Equal(Ms(100), service.State.Value.Pos);

            // Enabling again publishes the pending 600 ms position.
            service.Enabled = true;
            Assert.Equal(Ms(600), service.State.Value.Pos);
        }

        [Fact]
        public void Children_of_one_player_report_the_position_inside_their_own_group()
        {
            var root = new TimeLineGroup("root");
            using var player = new TimeLinePlayer2(root, _clocks, Owned.Give<IPrecisionTimerObs>(_timers.Create(Ms(10))));
            using var a = PlaybackService.CreateChildPlayer(player, root, "A");
            using var b = PlaybackService.CreateChildPlayer(player, root, "B");
            a.RootGroup.Add(new MelraLin.TimeLine.TimeLine { Duration = Ms(4000), Resolution = Ms(20) });
            b.RootGroup.Add(new MelraLin.TimeLine.TimeLine { Duration = Ms(6000), Resolution = Ms(40) });
            // B's group starts 2000 ms into the root. The root then ends at 2000 + 6000 = 8000 ms,
            // past A's 4000 ms.
            root.SetTimeLineOffset(b.RootGroup, Ms(2000));

            // Seeking A to 3000 moves the shared player. B, offset by 2000 ms, sees 3000 − 2000 =
            // 1000 in its own group.
            a.Seek(Ms(3000));

            // Both children drive the one shared player; B starts 2 s into the root.
            Assert.Same(a.Player, b.Player);
            Assert.Equal(Ms(3000), a.State.Value.Pos);
            Assert.Equal(Ms(1000), b.State.Value.Pos);
            // Duration and resolution are each child's own, not the shared root's 8 s.
            Assert.Equal((Ms(4000), Ms(20)), (a.Duration.Value, a.Resolution.Value));
            Assert.Equal((Ms(6000), Ms(40)), (b.Duration.Value, b.Resolution.Value));
            Assert.Equal(Ms(8000), player.Duration.Value);
        }

        [Fact]
        public void CanPlay_follows_whether_the_group_has_a_duration()
        {
            using var service = PlaybackService.CreateStandalone(_clocks, _timers, "empty", Ms(40));
            var values = new List<bool>();
            // The list starts with false, so subscribing delivers the current value straight away,
            // while the group is still empty.
            using var sub = service.CanPlay.Subscribe(values.Add);

            // No resolution is set; only the duration decides CanPlay.
            var timeLine = new MelraLin.TimeLine.TimeLine { Duration = Ms(500) };
            service.RootGroup.Add(timeLine);
            service.RootGroup.Remove(timeLine);

            Assert.Equal(new[] { false, true, false }, values);
        }

        [Fact]
        public void Disposing_a_child_takes_its_group_out_of_the_shared_root_and_keeps_the_player()
        {
            var root = new TimeLineGroup("root");
            var timer = (ManualTimer)_timers.Create(Ms(10));
            using var player = new TimeLinePlayer2(root, _clocks, Owned.Give<IPrecisionTimerObs>(timer));
            using var keep = PlaybackService.CreateChildPlayer(player, root, "keep");
            // Not in a using block, because the test disposes it explicitly.
            var child = PlaybackService.CreateChildPlayer(player, root, "gone");
            keep.RootGroup.Add(new MelraLin.TimeLine.TimeLine { Duration = Ms(1000) });
            child.RootGroup.Add(new MelraLin.TimeLine.TimeLine { Duration = Ms(3000) });
            // The player is started before the child goes, so the test can check that disposing
            // the child does not stop it.
            keep.Play();

            child.Dispose();

            Assert.Equal(new ITimeLine[] { keep.RootGroup }, root.Children);
            // The player's duration shrinks from the child's 3000 ms to the remaining 1000 ms.
            Assert.Equal(Ms(1000), player.Duration.Value);
            Assert.Equal(TimeLinePlayerState.Started, player.State.Value);
            Assert.False(timer.IsDisposed);
        }

        [Fact]
        public void Disposing_a_standalone_service_disposes_its_player_and_timer()
        {
            // Not in a using block; the test disposes it and then reads Player, which is still
            // reachable after disposal.
            var service = CreateStandalone(1000);

            service.Dispose();

            Assert.True(service.Player.IsDisposed);
            Assert.True(_timers.Timer.IsDisposed);
        }
    }
}
