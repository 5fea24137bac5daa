using MelraLin.Collect.CoreAudio;
using Xunit;

namespace MotionCatalyst.Tests.Collect.CoreAudio
{
    /// <summary>
    /// The audio trigger: a capture starts when the microphone level crosses the trigger percent, dated to the
    /// first loud sample; it fires once per crossing and re-arms when the level falls back.
    /// </summary>
    public sealed class AudioVolumeTriggerFilterTests
    {
        private static AudioVolumeTriggerFilter Filter(double percent) => new()
        {
            MaxSampleVolume = 32768,
            AudioTriggerPercent = percent,
            SamplePeriodTicks = 1000,
        };

        [Fact]
        public void Crossing_fires_once_dated_to_the_first_loud_sample_and_rearms_when_quiet()
        {
            var filter = Filter(0.25); // trigger level 8192
            var triggers = new List<(double Level, TimeSpan Time)>();
            var unTriggers = 0;
            filter.AudioTriggered += (level, time) => triggers.Add((level, time));
            filter.AudioUnTriggered += () => unTriggers++;
            var end = TimeSpan.FromSeconds(1);

            // The loud sample is the third of four: one sample period before the last one.
            filter.ProcessSamples(new short[] { 0, 100, 9000, 20000 }, end);
            filter.ProcessSamples(new short[] { 30000, 30000 }, end + TimeSpan.FromTicks(2000));

            var single = Assert.Single(triggers);
            Assert.Equal(end - TimeSpan.FromTicks(1000), single.Time);
            Assert.Equal(9000.0 / 32768, single.Level);
            Assert.True(filter.IsTriggered);

            filter.ProcessSamples(new short[] { 10, -10 }, end + TimeSpan.FromTicks(4000));

            Assert.Equal(1, unTriggers);
            Assert.False(filter.IsTriggered);
        }

        [Fact]
        public void Most_negative_sample_counts_as_full_scale()
        {
            var filter = Filter(1.0);
            var fired = false;
            filter.AudioTriggered += (_, _) => fired = true;

            filter.ProcessSamples(new short[] { short.MinValue }, TimeSpan.FromSeconds(1));

            Assert.True(fired);
        }

        [Fact]
        public void Normalized_level_triggers_without_a_time()
        {
            var filter = Filter(0.25);
            TimeSpan? time = null;
            filter.AudioTriggered += (_, t) => time = t;

            filter.ProcessLevel(0.3);

            Assert.Equal(TimeSpan.MinValue, time);
        }
    }
}
