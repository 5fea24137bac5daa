/*
 * Each test builds channels from plain value lists; in the first vectors each value equals its
 * time in seconds (1 at 1 s, 2 at 2 s), so the cut and the buffer contents can be read straight
 * off the values.
 */
using TelnoRen.Model.Common;
using Xunit;
using DataInfo = TelnoRen.Common.DataInfo;
using DataVector = TelnoRen.Common.DataVector;
using TimeInterval = TelnoRen.Common.TimeInterval;

namespace MotionCatalyst.Tests.ModelCommon
{
    /// <summary>
    /// The older force plate containers (TelnoRen.Model.Common): one data vector per channel, cut to a time interval,
    /// and a ring buffer that keeps only the newest samples.
    /// </summary>
    public sealed class ForcePlateDataTests
    {
        /// <summary>Sample i is at i seconds.</summary>
        private static DataVector Vector(params double[] values) =>
            new DataVector(values.Select((v, i) => new DataInfo("N", v, TimeSpan.FromSeconds(i + 1))));

        [Fact]
        public void An_interval_cuts_every_channel_and_keeps_the_weight()
        {
            var data = new ForcePlateData { PersonWeight = 80 };
            data.AddData(0, Vector(1, 2, 3, 4, 5));
            data.AddData(1, Vector(10, 20, 30, 40, 50));

            // Both ends are inclusive: 2 s to 4 s keeps the samples at 2, 3 and 4 s, giving three
            // values per channel and a Count of 3.
            var cut = data.GetInterval(new TimeInterval(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(4)));

            Assert.Equal(new[] { 2.0, 3, 4 }, cut.GetData(0).Select(d => d.Value));
            Assert.Equal(new[] { 20.0, 30, 40 }, cut.GetData(1).Select(d => d.Value));
            Assert.Equal(3, cut.Count);
            Assert.Equal(80, cut.PersonWeight);
        }

        [Fact]
        public void An_empty_container_has_no_interval()
        {
            // ThrowsAny accepts any exception type; only the fact that an empty container cannot
            // be cut is checked.
            Assert.ThrowsAny<Exception>(() => new ForcePlateData().GetInterval(new TimeInterval(TimeSpan.Zero, TimeSpan.FromSeconds(1))));
        }

        [Fact]
        public void The_ring_buffer_keeps_the_newest_samples_of_each_channel()
        {
            // Capacity 3 per channel: after 1, 2, 3 and then 4, 5 on channel 0, the two oldest are
            // dropped, leaving 3, 4, 5; Count is 3 while channel 1 holds one sample, and a channel
            // never written returns null.
            var buffer = new ForcePlateDataRingBuffer(3);
            buffer.AddData(0, Vector(1, 2, 3));
            buffer.AddData(0, Vector(4, 5));
            buffer.AddData(1, Vector(10));

            Assert.Equal(3, buffer.Count);
            Assert.Equal(new[] { 3.0, 4, 5 }, buffer.GetData(0).Select(d => d.Value));
            Assert.Equal(new[] { 10.0 }, buffer.GetData(1).Select(d => d.Value));
            Assert.Null(buffer.GetData(2));
        }
    }
}
