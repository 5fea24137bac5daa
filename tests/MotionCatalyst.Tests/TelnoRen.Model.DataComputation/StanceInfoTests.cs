/*
 * Checks how StanceInfo turns the centres of the two footprint analyses into a stance: an unsigned
 * width along X, a signed depth of left Y minus right Y, an angle in degrees, the midpoint as
 * centre, and an orientation taken from the depth. Small fakes implement the frame and footprint
 * interfaces. FootAt gives a footprint nothing but an analysis centre in centimetres, so only
 * those centres can affect the results.
 */
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.StanceData;
using Xunit;

namespace MotionCatalyst.Tests.ModelDataComputation
{
    /// <summary>
    /// The stance of one pressure frame (TelnoRen.Model.StanceData.StanceInfo): width, depth, angle, centre and
    /// orientation from the centres of the two footprints.
    /// </summary>
    public sealed class StanceInfoTests
    {
        /// <summary>
        /// Frame size follows Data, which defaults to one cell, so Rows and Columns are 1 without
        /// setup; Clone is a shallow copy that shares the same Data array.
        /// </summary>
        private sealed class Frame : IPressureSample
        {
            public TimeSpan TimeStamp { get; set; }
            public int[,] Data { get; set; } = new int[1, 1];
            public SIDistance2D CellSpacing { get; set; }
            public int Rows => Data.GetLength(0);
            public int Columns => Data.GetLength(1);
            public object Clone() => MemberwiseClone();
        }

        private sealed class Foot : IFootPrint
        {
            public IPressureIsland PressureData { get; set; }
            public IPressureIsland AccumulatedOutlineIsland { get; set; }
            public IFootprintAnalysis Analysis { get; set; }
            public PressureStats PressureStats { get; set; }
            /// <summary>
            /// HasData looks only at PressureData, which FootAt never sets, so every foot in this
            /// class reports no pressure data.
            /// </summary>
            public bool HasData => PressureData != null;
        }

        private static Foot FootAt(double xCm, double yCm) => new Foot
        {
            Analysis = new FootprintAnalysis { Center = new SIDistance2D(SIDistance.FromCentimeters(xCm), SIDistance.FromCentimeters(yCm)) },
        };

        private static StanceInfo Stance(Foot left, Foot right) => new StanceInfo(new Frame(), left, right, new PressureStats());

        [Fact]
        public void Width_depth_angle_and_centre_come_from_the_foot_centres()
        {
            // Left foot 10 cm further along Y than the right, feet 40 cm apart.
            var stance = Stance(FootAt(20, 60), FootAt(60, 50));

            Assert.True(stance.IsValid);
            Assert.Equal(0.40, stance.StanceWidth.Meters, 9);
            Assert.Equal(0.10, stance.StanceDepth.Meters, 9);
            // Worked value: atan(10 cm depth / 40 cm width) = atan(0.25) ≈ 14.036 degrees.
            Assert.Equal(14.036, stance.StanceAngle, 3);
            // The centre is the midpoint: ((20 + 60) / 2, (60 + 50) / 2) cm = (40, 55) cm.
            Assert.Equal(0.40, stance.Center.X.Meters, 9);
            Assert.Equal(0.55, stance.Center.Y.Meters, 9);
        }

        [Fact]
        public void Width_is_unsigned_and_depth_keeps_its_sign()
        {
            // The feet swapped sides: the width stays positive, the depth turns negative.
            var stance = Stance(FootAt(60, 50), FootAt(20, 56));

            Assert.Equal(0.40, stance.StanceWidth.Meters, 9);
            // Depth is 50 - 56 = -6 cm, while the width stays |20 - 60| = 40 cm.
            Assert.Equal(-0.06, stance.StanceDepth.Meters, 9);
            Assert.True(stance.StanceAngle < 0);
        }

        [Theory]
        // Depth = left Y - right Y; within +-5 cm the stance is neutral.
        [InlineData(50, 50, StanceOrientation.NEUTRAL)]
        [InlineData(54, 50, StanceOrientation.NEUTRAL)]
        [InlineData(46, 50, StanceOrientation.NEUTRAL)]
        [InlineData(56, 50, StanceOrientation.OPEN)]
        [InlineData(44, 50, StanceOrientation.CLOSED)]
        public void Orientation_follows_the_depth_beyond_five_centimetres(double leftYCm, double rightYCm, StanceOrientation expected)
        {
            // Only Y varies and the feet stay 40 cm apart in X. For example, 56 against 50 gives
            // +6 cm (OPEN), and 44 against 50 gives -6 cm (CLOSED).
            var stance = Stance(FootAt(20, leftYCm), FootAt(60, rightYCm));

            Assert.Equal(expected, stance.Orientation);
        }

        [Fact]
        public void A_foot_without_analysis_keeps_the_feet_but_computes_nothing()
        {
            var stance = Stance(FootAt(20, 60), new Foot());

            Assert.False(stance.IsValid);
            // HasData is expected to be true even though neither foot has PressureData, while
            // width and angle stay at zero.
            Assert.True(stance.HasData);
            Assert.Equal(0.0, stance.StanceWidth.Meters);
            Assert.Equal(0.0, stance.StanceAngle);
        }

        [Fact]
        public void Every_input_is_required()
        {
            Assert.Throws<ArgumentNullException>(() => new StanceInfo(null, FootAt(0, 0), FootAt(1, 1), new PressureStats()));
            Assert.Throws<ArgumentNullException>(() => new StanceInfo(new Frame(), FootAt(0, 0), null, new PressureStats()));
            Assert.Throws<ArgumentNullException>(() => new StanceInfo(new Frame(), FootAt(0, 0), FootAt(1, 1), null));
        }
    }
}
