using TelnoRen.Common.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommonUnits
{
    public class SIQuantityTests
    {
        [Fact]
        public void SIDistance_views_follow_meters()
        {
            var d = SIDistance.FromCentimeters(150);
            Assert.Equal(1.5, d.Meters, 12);
            Assert.Equal(1500, d.Millimeters, 9);

            d.Meters = 0.25;
            Assert.Equal(25, d.Centimeters, 9);
            Assert.Equal(SIDistance.FromMillimeters(250), d);
        }

        // The pad layouts split a width into cells (Width / Columns) and count cells
        // (distance / spacing).
        [Fact]
        public void SIDistance_arithmetic()
        {
            var width = SIDistance.FromMillimeters(480);
            Assert.Equal(SIDistance.FromMillimeters(15), width / 32);
            Assert.Equal(4.0, SIDistance.FromMeters(1) / SIDistance.FromCentimeters(25), 12);
            Assert.Equal(SIDistance.FromMeters(0.75), 3 * SIDistance.FromCentimeters(25));
            Assert.Equal(SIDistance.FromMeters(-0.5), -(SIDistance.FromMeters(1) - SIDistance.FromMeters(1.5)) * -1);
        }

        // FootPrintMaker starts its search with minX = Max and maxX = Min.
        [Fact]
        public void SIDistance_Min_and_Max_bound_a_search()
        {
            var values = new[] { SIDistance.FromCentimeters(12), SIDistance.FromCentimeters(-3), SIDistance.FromCentimeters(7) };
            var min = SIDistance.Max;
            var max = SIDistance.Min;
            foreach (var v in values)
            {
                if (v < min) min = v;
                if (v > max) max = v;
            }

            Assert.Equal(SIDistance.FromCentimeters(-3), min);
            Assert.Equal(SIDistance.FromCentimeters(12), max);
            Assert.True(SIDistance.FromMeters(1) >= SIDistance.FromCentimeters(100));
            Assert.True(SIDistance.FromMeters(1).CompareTo(SIDistance.FromMeters(2)) < 0);
        }

        [Fact]
        public void SIDistance2D_distance_between_points()
        {
            var a = SIDistance2D.FromCentimeters(10, 20);
            var b = SIDistance2D.FromCentimeters(40, 60);
            Assert.Equal(0.5, SIDistance2D.GetDistance(a, b).Meters, 12);
            Assert.Equal(0.5, (b - a).Distance.Meters, 12);
        }

        // CenterOfPressureUtils: weighted mean of corner positions.
        [Fact]
        public void SIDistance2D_weighted_mean()
        {
            var left = SIDistance2D.FromMeters(0, 0.4);
            var right = SIDistance2D.FromMeters(0.8, 0.4);

            var mean = (30 * left + 10 * right) / 40;

            Assert.Equal(0.2, mean.X.Meters, 12);
            Assert.Equal(0.4, mean.Y.Meters, 12);
            Assert.Equal(SIDistance2D.FromMeters(0.4, 0.4), (left + right) / 2.0);
        }

        [Fact]
        public void SIDistance2D_text_form_round_trips()
        {
            var p = SIDistance2D.Parse("0.68621875,0.36675");
            Assert.Equal(0.68621875, p.X.Meters);
            Assert.Equal(0.36675, p.Y.Meters);
            Assert.Equal(p, SIDistance2D.Parse(p.ToString()));
            Assert.Throws<FormatException>(() => SIDistance2D.Parse("1,2,3"));
        }

        [Fact]
        public void SIRectangle_sorts_corners_and_crops_each_edge()
        {
            var r = new SIRectangle(SIDistance2D.FromMeters(10, 0), SIDistance2D.FromMeters(0, 10));
            Assert.Equal(SIDistance2D.FromMeters(0, 0), r.BottomLeft);
            Assert.Equal(SIDistance2D.FromMeters(10, 10), r.TopRight);

            var cropped = SIRectangle.Crop(r, SIMargins.FromMeters(1, 2, 3, 4));

            Assert.Equal(SIDistance2D.FromMeters(1, 4), cropped.BottomLeft);
            Assert.Equal(SIDistance2D.FromMeters(7, 8), cropped.TopRight);
            Assert.Equal(SIDistance.FromMeters(6), cropped.Width);
            Assert.Equal(SIDistance.FromMeters(4), cropped.Height);
            Assert.Equal(SIDistance2D.FromMeters(4, 6), cropped.Centre);
            Assert.Equal(SIDistance2D.FromMeters(1, 8), cropped.TopLeft);
            Assert.Equal(SIDistance2D.FromMeters(7, 4), cropped.BottomRight);
        }

        // SinglePressurePadLayout crops the pad size by its insensitive margins.
        [Fact]
        public void SIRectangle_crop_of_a_size_starts_at_the_origin()
        {
            var bounds = SIRectangle.Crop(SIDistance2D.FromMillimeters(840, 490), SIMargins.FromMillimeters(15, 15, 15, 15));
            Assert.Equal(15, bounds.Left.Millimeters, 9);
            Assert.Equal(15, bounds.Bottom.Millimeters, 9);
            Assert.Equal(810, bounds.Width.Millimeters, 9);
            Assert.Equal(460, bounds.Height.Millimeters, 9);

            var cell = new SIRectangle(SIDistance2D.FromCentimeters(1, 2), SIDistance.FromCentimeters(3), SIDistance.FromCentimeters(4));
            Assert.Equal(SIDistance2D.FromCentimeters(4, 6), cell.TopRight);
        }

        [Fact]
        public void SIMass_arithmetic_and_comparison()
        {
            var zeroSet = SIMass.FromKilograms(1.5);
            var reading = SIMass.FromKilograms(80);
            Assert.Equal(78.5, (reading - zeroSet).Kilograms, 12);
            Assert.True(reading > SIMass.FromKilograms(70));
            Assert.True(zeroSet < SIMass.FromKilograms(1.6));
            var sum = SIMass.FromKilograms(0);
            sum += reading;
            Assert.Equal(reading, sum);
        }

        [Fact]
        public void SIForce_kilograms_are_kilogram_force()
        {
            Assert.Equal(9.80665, SIForce.FromKilograms(1).Newtons, 12);
            Assert.Equal(2.0, SIForce.FromNewtons(2 * 9.80665).Kilograms, 12);
            Assert.Equal(SIForce.FromNewtons(-5), -SIForce.FromNewtons(5));
            Assert.Equal(10.0, (SIForce.FromNewtons(5) / 0.5).Newtons, 12);
        }

        [Fact]
        public void SITorque_carries_newtonmeters()
        {
            Assert.True(TelnoRen.Common.Interfaces.SIUnitTypes.Torque == SITorque.Unit);
            Assert.True(SITorque.FromNewtonmeters(60).CompareTo(SITorque.FromNewtonmeters(-60)) > 0);
            Assert.Equal(-60, (-SITorque.FromNewtonmeters(60)).Newtonmeters);
        }

        [Fact]
        public void SIDistribution_fractions()
        {
            var d = SIDistribution.FromFirstFraction(0.3);
            Assert.Equal(0.3, d.First, 12);
            Assert.Equal(0.7, d.Second, 12);
            Assert.Equal(0.5, SIDistribution.Even.First);
            Assert.Equal(0.5, SIDistribution.Even.Second);
            Assert.Equal(0.0, SIDistribution.FromFractions(1.0, 0.0).Second);
        }
    }
}
