/*
 * Tests DataVector, a sequence of DataInfo: selecting and removing time intervals, finding
 * elements by index or time, adding element by element, and the running sums of DataVectorCS. The
 * Vector helper puts every value in "N" and stamps the value at position i with i seconds, so a
 * time in seconds equals its index.
 */
using TelnoRen.Common;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommon
{
    public class DataVectorTests
    {
        private static DataVector Vector(params double[] values) =>
            new DataVector(values.Select((v, i) => new DataInfo("N", v, TimeSpan.FromSeconds(i))));

        private static double[] Values(IDataVector vector) => vector.Elements.Select(e => e.Value).ToArray();

        [Fact]
        public void Interval_selection_and_removal_include_both_ends()
        {
            var vector = Vector(10, 11, 12, 13, 14);
            var interval = new TimeInterval(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3));

            // Both ends of 1–3 s are kept, giving 11, 12, 13. Up to 1 s gives the samples at 0 and
            // 1 s.
            Assert.Equal(new double[] { 11, 12, 13 }, Values(vector.GetInterval(interval)));
            Assert.Equal(new double[] { 10, 11 }, Values(vector.GetIntervalUpTo(TimeSpan.FromSeconds(1))));

            // RemoveInterval changes the vector in place and drops both boundary samples as well.
            vector.RemoveInterval(interval);
            Assert.Equal(new double[] { 10, 14 }, Values(vector));
        }

        [Fact]
        public void Lookups_by_index_and_time()
        {
            var vector = Vector(10, 11, 12);

            // An index past either end returns the null instance instead of throwing.
            Assert.True(vector.Get(3).IsNull);
            Assert.True(vector.Get(-1).IsNull);
            Assert.Equal(11, vector.Get(TimeSpan.FromSeconds(1)).Value);
            // Get by time needs an exact match. GetFirstAfter(1.5 s) returns the sample at 2 s
            // (index 2), and the index is -1 when nothing lies after 3 s.
            Assert.Throws<ArgumentException>(() => vector.Get(TimeSpan.FromSeconds(1.5)));
            Assert.Equal(12, vector.GetFirstAfter(TimeSpan.FromSeconds(1.5)).Value);
            Assert.Equal(2, vector.GetIndexOfFirstAfter(TimeSpan.FromSeconds(1.5)));
            Assert.Equal(-1, vector.GetIndexOfFirstAfter(TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void Elementwise_arithmetic_pairs_by_position_and_needs_equal_lengths()
        {
            var a = Vector(1, 2, 3);

            Assert.Equal(new double[] { 5, 7, 9 }, Values(a.AddElementwiseBy(Vector(4, 5, 6))));
            Assert.Equal(new double[] { 3, 4, 5 }, Values(a.AddElementwiseBy(2.0)));
            // AddElementwiseBy returns a new vector and leaves a unchanged.
            Assert.Equal(new double[] { 1, 2, 3 }, Values(a));
            // The operands are paired by position, so three elements against two throws exactly
            // System.Exception.
            Assert.Throws<Exception>(() => a.AddElementwiseBy(Vector(1, 2)));
        }

        [Fact]
        public void Cumulative_sums_follow_added_values()
        {
            var vector = new DataVectorCS();
            foreach (var info in Vector(1, 2, 3))
            {
                vector.Add(info);
            }

            // CumSum1 is the running sum 1, 1+2, 1+2+3. CumSum2 is the running sum of squares 1,
            // 1+4, 1+4+9.
            Assert.Equal(new double[] { 1, 3, 6 }, Values(vector.CumSum1));
            Assert.Equal(new double[] { 1, 4, 10 }, Values(vector.CumSum2));
        }
    }
}
