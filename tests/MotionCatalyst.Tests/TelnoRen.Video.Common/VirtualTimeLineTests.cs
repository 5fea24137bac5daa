/*
 * Exercises VirtualTimeLine, which places tracks, each with a length and an offset, on one shared
 * line. Duration spans the enabled tracks. Position is clamped to Duration and translated into
 * each track's own position. A sync session shifts offsets so chosen points line up. Start, Pause
 * and Stop move Position with real time, and Stopped reports whether the stop was asked for.
 */
using System;
using System.Diagnostics;
using System.Threading;
using TelnoRen.Video.Common;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoCommon
{
    public class VirtualTimeLineTests
    {
        /// <summary>
        /// Shorthand that turns seconds into a TimeSpan.
        /// </summary>
        private static TimeSpan S(double seconds) => TimeSpan.FromSeconds(seconds);

        [Fact]
        public void The_line_spans_the_enabled_tracks_and_a_seek_stays_on_it()
        {
            using var line = new VirtualTimeLine();
            line.AddTimeLine(new VirtualTimeLineEntry(1, S(10), S(2)));
            line.AddTimeLine(new VirtualTimeLineEntry(2, S(4), S(5)));

            // Offsets 2 s and 5 s, ends 12 s and 9 s: the line starts at the earliest track.
            Assert.Equal(S(10), line.Duration);
            // Track 2 starts at offset 5 s, which is 3 s after the line's start at 2 s.
            Assert.Equal(S(3), line.GetFullStartPositionForTimeLine(2));

            line.Position = S(20);
            // A seek past the end is clamped to Duration.
            Assert.Equal(S(10), line.Position);

            line.Position = S(4);
            // 4 s on the line minus track 2's start at 3 s gives 1 s into the track.
            Assert.Equal(S(1), line.GetPositionForTimeLine(2));
            line.Position = S(2);
            // At 2 s track 2 has not begun, so its position is zero rather than negative.
            Assert.Equal(TimeSpan.Zero, line.GetPositionForTimeLine(2));

            // Disabling the first track leaves only the second one on the line.
            line.SetTimeLineEnabled(1, false);
            // Only track 2 remains, spanning 5 s to 9 s, which gives 4 s.
            Assert.Equal(S(4), line.Duration);
        }

        [Fact]
        public void Past_the_end_of_a_later_track_its_position_is_its_length()
        {
            using var line = new VirtualTimeLine();
            line.AddTimeLine(new VirtualTimeLineEntry(1, S(10), S(2)));
            line.AddTimeLine(new VirtualTimeLineEntry(2, S(4), S(5)));

            // The second track runs from 3 s to 7 s on the line.
            line.Position = S(8);
            // 8 s on the line is 5 s into track 2, capped at the track's 4 s length.
            Assert.Equal(S(4), line.GetPositionForTimeLine(2));
        }

        [Fact]
        public void Stopping_a_sync_lines_up_the_chosen_sync_points()
        {
            using var line = new VirtualTimeLine();
            // Both tracks are 10 s long and start at zero, so the sync alone sets their offsets.
            line.AddTimeLine(new VirtualTimeLineEntry(1, S(10), TimeSpan.Zero));
            line.AddTimeLine(new VirtualTimeLineEntry(2, S(10), TimeSpan.Zero));

            line.StartSync();
            line.SetSyncPositionForTimeLine(1, S(3));
            line.SetSyncPositionForTimeLine(2, S(8));
            // During a sync, each track's position is set on its own and reads back unchanged.
            Assert.Equal(S(3), line.GetPositionForTimeLine(1));
            line.StopSync();

            Assert.False(line.Syncing);
            // To line up 3 s of track 1 with 8 s of track 2, track 1 is shifted by 8 − 3 = 5 s,
            // while track 2 keeps offset zero.
            Assert.Equal(S(5), line.GetOffsetOfTimeLine(1));
            Assert.Equal(TimeSpan.Zero, line.GetOffsetOfTimeLine(2));
            // The line lands on the shared sync point, 8 s into track 2.
            Assert.Equal(S(8), line.Position);
            // Track 1 now ends at 5 + 10 = 15 s, after track 2's end at 10 s.
            Assert.Equal(S(15), line.Duration);
        }

        [Fact]
        public void Playing_advances_at_the_playback_rate_pause_holds_and_stop_rewinds()
        {
            using var line = new VirtualTimeLine();
            line.AddTimeLine(new VirtualTimeLineEntry(1, S(10), TimeSpan.Zero));
            // Stays null until Stopped fires, then holds the flag that was passed.
            bool? explicitStop = null;
            line.Stopped += e => explicitStop = e;

            var watch = Stopwatch.StartNew();
            line.Start();
            Thread.Sleep(300);
            line.Pause();
            var elapsed = watch.Elapsed;
            Thread.Sleep(20);

            // Read 20 ms after Pause, so a tick that arrived late would show up here.
            var paused = line.Position;
            Assert.Equal(VirtualTimeLine.StateEnum.Paused, line.State);
            // The default rate is 0.5 and play begins 50 ms after Start.
            Assert.InRange(paused, TimeSpan.FromTicks(1), TimeSpan.FromTicks((long)(elapsed.Ticks * line.PlaybackRate)));
            Thread.Sleep(50);
            // While paused, the position does not advance.
            Assert.Equal(paused, line.Position);

            line.Stop();
            Assert.Equal(TimeSpan.Zero, line.Position);
            // Stop rewinds to zero and reports true because the stop was asked for.
            Assert.True(explicitStop);
        }

        [Fact]
        public void Reaching_the_end_stops_by_itself_at_position_zero()
        {
            using var line = new VirtualTimeLine();
            // A 30 ms track makes playback reach its end almost at once.
            line.AddTimeLine(new VirtualTimeLineEntry(1, TimeSpan.FromMilliseconds(30), TimeSpan.Zero));
            using var stopped = new ManualResetEventSlim();
            bool? explicitStop = null;
            line.Stopped += e => { explicitStop = e; stopped.Set(); };

            line.Start();

            Assert.True(stopped.Wait(TimeSpan.FromSeconds(5)));
            // Leaves time after Stopped is raised before the state and position are checked.
            Thread.Sleep(50);
            // False because the line reached its end without a call to Stop.
            Assert.False(explicitStop);
            Assert.Equal(VirtualTimeLine.StateEnum.Stopped, line.State);
            Assert.Equal(TimeSpan.Zero, line.Position);
        }
    }
}
