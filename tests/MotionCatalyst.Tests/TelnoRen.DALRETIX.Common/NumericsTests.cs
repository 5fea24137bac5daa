using MelraLin.Utils.Types;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Services.Logging;
using Xunit;

namespace MotionCatalyst.Tests.DalretixCommon
{
    public class NumericsTests
    {
        static NumericsTests()
        {
            // The "not found" paths log; a plain debug logger keeps them off the registry fallback.
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        private static List<TimeSample<double>> Samples(params double[] values) =>
            values.Select((v, i) => new TimeSample<double>(TimeSpan.FromMilliseconds(i), v)).ToList();

        // One AnalyzeInfo1D per inner value (the first and last values only give the slopes); the
        // sample at index i of values lies at i ms.
        private static List<AnalyzeInfo1D> Analysis(params double[] values)
        {
            var samples = Samples(values);
            return Enumerable.Range(1, values.Length - 2)
                .Select(i => new AnalyzeInfo1D(samples[i], samples[i - 1], samples[i + 1], SIUnitTypes.Newton))
                .ToList();
        }

        private static TimeSpan Ms(double ms) => TimeSpan.FromMilliseconds(ms);

        // The smoothing overloads are called through reflection: a third overload takes WPF points,
        // and naming the method in C# would make the compiler (and the binder) load WindowsBase,
        // which the Linux test host does not have.
        private static T Smooth<T>(T source, int filterWidth)
        {
            var method = typeof(Numerics).GetMethods().Single(m => m.Name == nameof(Numerics.SmoothBySavitzkyGolay) && TakesFirst(m, typeof(T)));
            try
            {
                return (T)method.Invoke(null, new object[] { source, filterWidth });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static bool TakesFirst(System.Reflection.MethodInfo method, Type type)
        {
            try
            {
                return method.GetParameters()[0].ParameterType == type;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        [Fact]
        public void Smoothing_weighs_each_window_by_gaussian_integers_and_copies_the_edges_raw()
        {
            // Width 5 weighs with 7, 11, 13, 11, 7 (sum 49), so an impulse of 49 spreads as those weights.
            var source = Samples(1, 2, 0, 0, 49, 0, 0, 0, 5, 6);

            var smoothed = Smooth(source, 5);

            Assert.Equal(source.Select(s => s.Time), smoothed.Select(s => s.Time));
            Assert.Equal(new double[] { 1, 2 }, smoothed.Take(2).Select(s => s.Data));
            Assert.Equal(new double[] { 5, 6 }, smoothed.Skip(8).Select(s => s.Data));
            var expected = new[] { 7 * 1 + 11 * 2 + 7 * 49, 7 * 2 + 11 * 49, 13 * 49, 11 * 49, 7 * 49 + 7 * 5, 11 * 5 + 7 * 6 }.Select(sum => Math.Round(sum / 49.0, 9));
            Assert.Equal(expected, smoothed.Skip(2).Take(6).Select(s => Math.Round(s.Data, 9)));
        }

        [Fact]
        public void Smoothing_keeps_too_short_data_and_refuses_an_even_width()
        {
            var shortList = Samples(1, 2, 3, 4, 5);
            Assert.Same(shortList, Smooth(shortList, 5));

            Assert.Throws<ArgumentException>(() => Smooth(Samples(1, 2, 3, 4, 5, 6, 7), 4));
        }

        [Fact]
        public void Smoothing_a_data_vector_gives_every_sample_the_first_samples_unit()
        {
            var vector = new DataVector(Enumerable.Range(0, 7).Select(i => new DataInfo(i == 0 ? "N" : "kg", i, TimeSpan.FromSeconds(i))));

            var smoothed = Smooth(vector, 3);

            Assert.Equal(7, smoothed.Count);
            Assert.All(smoothed.Elements, e => Assert.Equal("N", e.Unit));
            Assert.Equal(vector.Elements.Select(e => e.Time), smoothed.Elements.Select(e => e.Time));
        }

        [Fact]
        public void Speed_is_the_mean_slope_per_tick_and_samples_must_be_in_time_order()
        {
            var samples = new[] { new TimeSample<double>(TimeSpan.FromTicks(0), 2), new TimeSample<double>(TimeSpan.FromTicks(1), 4), new TimeSample<double>(TimeSpan.FromTicks(2), 8) };

            var info = new AnalyzeInfo1D(samples[1], samples[0], samples[2], SIUnitTypes.Newton);

            Assert.Equal(3, info.Speed);
            Assert.Equal(2, info.Acceleration);
            Assert.Equal(4, info.Element.Value);
            Assert.Throws<AnalysisException>(() => new AnalyzeInfo1D(samples[1], samples[1], samples[2], SIUnitTypes.Newton));
        }

        [Fact]
        public void Crossings_are_the_first_samples_on_the_other_side_and_the_reference_counts_as_above()
        {
            var data = Analysis(9, 1, -1, -2, 0, 3, 3, -1, 9);

            var crossings = Numerics.FindCrosspoints(data, 0);

            Assert.Equal(new[] { Ms(2), Ms(4), Ms(7) }, crossings.Select(c => c.Time));
            Assert.Null(Numerics.FindZeroCrosspoints(new List<AnalyzeInfo1D>()));
            Assert.Equal(Ms(4), Numerics.FindZeroCrosspointBefore(crossings, Ms(5)).Time);
            Assert.Equal(Ms(7), Numerics.FindCrosspointAfter(crossings, Ms(4)).Time);
            Assert.Null(Numerics.FindCrosspointAfter(crossings, Ms(7)));
            Assert.Throws<ArgumentException>(() => Numerics.FindCrosspointAfter(new List<AnalyzeInfo1D>(), Ms(0)));
        }

        [Fact]
        public void Tops_and_bottoms_are_found_from_the_slope_and_filtered_by_level()
        {
            // Tops at 3 ms (value 6) and 9 ms (value 3); bottom at 6 ms (value -2).
            var data = Analysis(0, 0, 2, 6, 5, 1, -2, 1, 2, 3, 2.5, 2);

            Assert.Equal(new[] { Ms(3), Ms(9) }, Numerics.FindTops(data, 0, Ms(0), Ms(11)).Select(t => t.Time));
            Assert.Equal(new[] { Ms(3) }, Numerics.FindTops(data, 4, Ms(0), Ms(11)).Select(t => t.Time));
            Assert.Equal(Ms(6), Numerics.FindLocalBottomAfter(data, Ms(3)).Time);
            Assert.Equal(Ms(3), Numerics.FindLocalTopBefore(data, Ms(6)).Time);
            Assert.Null(Numerics.FindLocalTopAfter(data, Ms(10)));
        }

        [Fact]
        public void Tops_after_the_end_of_the_window_are_left_out()
        {
            // Tops at 3 ms and 9 ms; a window that ends at 5 ms holds only the first.
            var data = Analysis(0, 0, 2, 6, 5, 1, -2, 1, 2, 3, 2.5, 2);

            Assert.Equal(new[] { Ms(3) }, Numerics.FindTops(data, 0, Ms(0), Ms(5)).Select(t => t.Time));
        }

        [Fact]
        public void First_positive_peak_skips_a_peak_whose_flanks_are_too_small()
        {
            // A small bump (top 1 at 3 ms) and then a big peak (top 8 at 9 ms), each between bottoms.
            var data = Analysis(0, -1, 0, 1, 0.5, -1, -1.5, 2, 5, 8, 7, 2, -1, -1.5, -1, -1);

            var peak = Numerics.FindFirstPositivePeak(data, Ms(1), Ms(20), 3, 20);

            Assert.Equal(Ms(9), peak.Time);
            Assert.Null(Numerics.FindFirstPositivePeak(data, Ms(1), Ms(20), 30, 40));
            Assert.Throws<ArgumentException>(() => Numerics.FindFirstPositivePeak(new List<AnalyzeInfo1D>(), Ms(1), Ms(2), 0, 1));
        }

        [Fact]
        public void First_positive_peak_is_the_top_of_a_symmetric_peak_and_null_without_a_top()
        {
            // Top 4 at 4 ms between bottoms at 1 and 7 ms; its central slope is zero.
            var peak = Numerics.FindFirstPositivePeak(Analysis(0, 0, 0, 1, 4, 1, 0, 0, 0), Ms(1), Ms(20), 3, 20);

            Assert.Equal(Ms(4), peak.Time);
            Assert.Null(Numerics.FindFirstPositivePeak(Analysis(0, 1, 2, 3, 4), Ms(1), Ms(20), 3, 20));
        }
    }
}
