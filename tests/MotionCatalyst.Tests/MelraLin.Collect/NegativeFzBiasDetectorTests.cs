/*
 * Tests of NegativeFzBiasDetector. Observe takes batches of raw samples, remembers the start of a
 * stretch below the threshold across calls, and returns true on the batch where that stretch first
 * reaches one second. Reset clears the stretch.
 */
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using Xunit;

namespace MotionCatalyst.Tests.Collect
{
    /// <summary>
    /// A force plate whose vertical force (channel 2) stays below -2 kgf (about -19.6 N) for a
    /// second is reported once.
    /// </summary>
    public class NegativeFzBiasDetectorTests
    {
        private static readonly int[] Channels = [0, 1, 2];

        /// <summary>
        /// Channels 0 and 1 hold fixed values; only channel 2, the vertical force, varies.
        /// </summary>
        private static RawForceSample Fz(double seconds, float newtons) =>
            new(Channels, new float[] { 5, -5, newtons }, TimeSpan.FromSeconds(seconds));

        [Fact]
        public void A_negative_vertical_force_held_for_a_second_is_reported_once_until_the_force_recovers()
        {
            var detector = new NegativeFzBiasDetector();

            Assert.False(detector.Observe([Fz(0.0, -25), Fz(0.5, -25)]));
            // The stretch began at 0.0 in the previous batch, so the sample at 1.0 completes the
            // second.
            Assert.True(detector.Observe([Fz(0.9, -25), Fz(1.0, -25)]));
            Assert.False(detector.Observe([Fz(1.5, -25), Fz(3.0, -25)]));

            // Back above the threshold rearms it; a new second below reports again.
            Assert.False(detector.Observe([Fz(3.1, 0), Fz(3.2, -25)]));
            Assert.True(detector.Observe([Fz(4.2, -25)]));
        }

        [Fact]
        public void Dips_shorter_than_a_second_or_not_below_the_threshold_are_not_reported()
        {
            var detector = new NegativeFzBiasDetector();

            // The -19 at 0.9 ends the first stretch; the next one runs only from 1.5 to 2.4, which
            // is 0.9 s.
            Assert.False(detector.Observe([Fz(0.0, -25), Fz(0.8, -25), Fz(0.9, -19), Fz(1.5, -25), Fz(2.4, -25)]));
            // -19.5 N is not below about -19.6 N, so two seconds of it never count.
            Assert.False(detector.Observe([Fz(3.0, -19.5f), Fz(5.0, -19.5f)]));
        }

        [Fact]
        public void Reset_forgets_a_stretch_below_the_threshold()
        {
            var detector = new NegativeFzBiasDetector();
            detector.Observe([Fz(0.0, -25), Fz(0.6, -25)]);

            detector.Reset();

            // Without Reset this sample would come a full second after 0.0 and report. After Reset
            // the stretch starts at 1.0 and reports at 2.0.
            Assert.False(detector.Observe([Fz(1.0, -25)]));
            Assert.True(detector.Observe([Fz(2.0, -25)]));
        }
    }
}
