/*
 * These tests drive TimeLinePlayer2 without real time. A manual clock is advanced by hand, a
 * factory hands out that one clock, and a timer fires only when the test calls Tick. Elapse moves
 * the clock and then ticks, so each tick shows the player exactly the time the test added. The
 * root timeline is 10 s long with a 40 ms resolution, and the expected positions below are worked
 * from those two values.
 */
using System.Reactive;
using MelraLin.TimeLine;
using MelraLin.Utils;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.TimeLine
{
    /// <summary>
    /// Playback rules of TimeLinePlayer2, driven by a hand-set clock and hand-fired timer ticks.
    /// </summary>
    public class TimeLinePlayer2Tests
    {
        /// <summary>
        /// Now is a plain field that is returned as it is, so time stands still between calls to
        /// Elapse.
        /// </summary>
        private sealed class ManualClock : IPrecisionClock
        {
            public TimeSpan Now;
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => Now;
            public void Dispose() { }
        }

        private sealed class ManualClockFactory : IPrecisionClockFactory
        {
            public readonly ManualClock Clock = new();
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            /// <summary>
            /// The same clock is returned whatever precision is asked for, so advancing Now reaches
            /// whatever clock the player holds.
            /// </summary>
            public IPrecisionClock CreateClock(bool highPrecision) => Clock;
            public void Dispose() { }
        }

        /// <summary>
        /// IsRunning only records Start and Stop, which lets the tests check that the player
        /// started or stopped its timer.
        /// </summary>
        private sealed class ManualTimer : IPrecisionTimerObs, IObservable<Unit>
        {
            private readonly List<IObserver<Unit>> _observers = new();
            public IObservable<Unit> TickObs => this;
            public bool IsRunning { get; private set; }
            public void Start() => IsRunning = true;
            public void Stop() => IsRunning = false;
            public void Dispose() => IsRunning = false;

            public IDisposable Subscribe(IObserver<Unit> observer)
            {
                _observers.Add(observer);
                return new Unsubscriber(() => _observers.Remove(observer));
            }

            public void Tick()
            {
                // Ticking goes over a copy of the list, so an observer that unsubscribes during
                // OnNext does not change the list being iterated.
                foreach (var observer in _observers.ToList())
                    observer.OnNext(Unit.Default);
            }

            private sealed class Unsubscriber(Action dispose) : IDisposable
            {
                public void Dispose() => dispose();
            }
        }

        private readonly ManualClockFactory _clocks = new();
        private readonly ManualTimer _timer = new();
        private readonly MelraLin.TimeLine.TimeLine _root = new("root")
        {
            Duration = TimeSpan.FromSeconds(10),
            Resolution = TimeSpan.FromMilliseconds(40)
        };

        /// <summary>
        /// A new player is built for each test over the shared timeline, clock factory and manual
        /// timer.
        /// </summary>
        private TimeLinePlayer2 CreatePlayer() => new(_root, _clocks, Owned.Give<IPrecisionTimerObs>(_timer));

        private void Elapse(double ms)
        {
            // The clock moves before the tick, so the player reads the advanced time when it
            // handles the tick.
            _clocks.Clock.Now += TimeSpan.FromMilliseconds(ms);
            _timer.Tick();
        }

        /// <summary>
        /// The clock advances 100 ms, and the position moves by 100 ms times the rate: 100 ms at
        /// 1.0, 200 ms at 2.0, and 50 ms at 0.5.
        /// </summary>
        [Theory]
        [InlineData(1.0, 100)]
        [InlineData(2.0, 200)]
        [InlineData(0.5, 50)]
        public void A_started_player_moves_by_the_elapsed_clock_time_times_the_rate(double rate, double expectedMs)
        {
            using var player = CreatePlayer();
            player.Rate.Value = rate;

            player.Start();
            Assert.True(_timer.IsRunning);
            Elapse(100);

            Assert.Equal(TimeSpan.FromMilliseconds(expectedMs), player.Position.Value);
            Assert.Equal(TimeLinePlayerState.Started, player.State.Value);
        }

        /// <summary>
        /// Playback starts at 9900 ms and 300 ms pass, giving 10200 ms, which is past the 10000 ms
        /// end. Without looping the position stops at 10000 ms and the player pauses. With looping
        /// the 200 ms overrun wraps to 200 ms and playback continues.
        /// </summary>
        [Theory]
        [InlineData(false, 10000, TimeLinePlayerState.Paused)]
        [InlineData(true, 200, TimeLinePlayerState.Started)]
        public void Passing_the_end_pauses_at_the_end_or_wraps_when_looping(bool loop, double expectedMs, TimeLinePlayerState expectedState)
        {
            using var player = CreatePlayer();
            player.Loop = loop;
            player.Seek(TimeSpan.FromMilliseconds(9900));

            player.Start();
            Elapse(300);

            Assert.Equal(TimeSpan.FromMilliseconds(expectedMs), player.Position.Value);
            Assert.Equal(expectedState, player.State.Value);
        }

        /// <summary>
        /// A Seek on a stopped player returns true and leaves it Paused. The target is clamped to
        /// the timeline: -2000 becomes 0, 12000 becomes 10000, and 4000 stays as it is.
        /// </summary>
        [Theory]
        [InlineData(-2000, 0)]
        [InlineData(4000, 4000)]
        [InlineData(12000, 10000)]
        public void Seeking_from_stopped_pauses_and_clamps_to_the_duration(double targetMs, double expectedMs)
        {
            using var player = CreatePlayer();

            Assert.True(player.Seek(TimeSpan.FromMilliseconds(targetMs)));

            Assert.Equal(TimeLinePlayerState.Paused, player.State.Value);
            Assert.Equal(TimeSpan.FromMilliseconds(expectedMs), player.Position.Value);
        }

        [Fact]
        public void Stepping_moves_whole_frames_of_the_finest_resolution_and_pauses()
        {
            using var player = CreatePlayer();
            // Stepping is refused while the player is stopped.
            Assert.False(player.Step(1)); // stopped: no step

            player.Seek(TimeSpan.FromSeconds(1));
            player.Start();

            // No time has elapsed, so the position is still 1000 ms. Three 40 ms frames back gives
            // 1000 − 120 = 880 ms, and stepping also pauses playback.
            Assert.True(player.Step(-3));
            Assert.Equal(TimeLinePlayerState.Paused, player.State.Value);
            Assert.Equal(TimeSpan.FromMilliseconds(880), player.Position.Value);
        }

        [Fact]
        public void Stop_with_reset_leaves_the_player_stopped_at_zero_and_without_reset_stopped_where_it_was()
        {
            using var player = CreatePlayer();
            player.Start();
            Elapse(500);

            // Stopping without a reset keeps the 500 ms position and stops the timer.
            player.Stop(resetPosition: false);
            Assert.Equal(TimeLinePlayerState.Stopped, player.State.Value);
            Assert.Equal(TimeSpan.FromMilliseconds(500), player.Position.Value);
            Assert.False(_timer.IsRunning);

            player.Start();
            // Stop with no argument resets the position to zero.
            player.Stop();
            Assert.Equal(TimeLinePlayerState.Stopped, player.State.Value);
            Assert.Equal(TimeSpan.Zero, player.Position.Value);
        }

        [Fact]
        public void A_temporary_stop_restores_the_position_and_playback_when_disposed()
        {
            using var player = CreatePlayer();
            player.Start();
            Elapse(700);

            // The temporary stop moves the position to zero and leaves the Started state.
            // Disposing the returned handle restores the 700 ms position and resumes playback.
            var stop = player.TemporaryStop();
            Assert.NotEqual(TimeLinePlayerState.Started, player.State.Value);
            Assert.Equal(TimeSpan.Zero, player.Position.Value);

            stop.Dispose();
            Assert.Equal(TimeLinePlayerState.Started, player.State.Value);
            Assert.Equal(TimeSpan.FromMilliseconds(700), player.Position.Value);
        }
    }
}
