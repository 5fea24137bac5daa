using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCollectHardwareVersions
{
    // Paths that log (version 0 fallback, unknown filter version) are left out: the logger reads
    // the Windows registry.
    public class MotionPlateSpecificationsTests
    {
        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(1004)]
        [InlineData(1005)]
        public void Version_numbers_round_trip(int version)
        {
            var plate = MotionPlateSpecifications.GetFromVersionNumber(version);
            Assert.Equal(version, MotionPlateSpecifications.GetVersionNumber(plate));
        }

        [Theory]
        [InlineData(7)]
        [InlineData(-1)]
        [InlineData(1006)]
        public void Unknown_version_numbers_are_refused(int version)
        {
            Assert.Throws<NotSupportedException>(() => MotionPlateSpecifications.GetFromVersionNumber(version));
        }

        [Fact]
        public void Test_plates_carry_test_device_types()
        {
            var plate = MotionPlateSpecifications.TestVersion1004;
            Assert.Equal(ForcePlateDeviceType.TestDeviceMp4, plate.ForcePlate.MeasurementDeviceType);
            Assert.Equal(PressurePadDeviceType.TestDeviceMp4, plate.PressurePad.MeasurementDeviceType);
            Assert.Equal(PressurePadDeviceType.BrisaVo, MotionPlateSpecifications.Version4.PressurePad.MeasurementDeviceType);
        }

        [Fact]
        public void Pressure_cell_bounds_are_moved_to_plate_coordinates()
        {
            var plate = MotionPlateSpecifications.Version4;
            var onPad = plate.PressurePad.GetCellBounds(0, 0, true);
            var onPlate = plate.GetPressureCellBounds(0, 0);

            Assert.Equal(onPad.Left.Millimeters + 8.5, onPlate.Left.Millimeters, 9);
            Assert.Equal(onPad.Bottom.Millimeters + 8.5, onPlate.Bottom.Millimeters, 9);
            Assert.Equal(onPad.Width.Millimeters, onPlate.Width.Millimeters, 9);
        }
    }

    public class PressurePadVersionTests
    {
        [Fact]
        public void Device_names_come_from_the_string_values()
        {
            Assert.Equal("BrisaVo", new PressurePadVersion3().MeasurementDeviceName);
            Assert.Equal("Zebris", new PressurePadVersion5().MeasurementDeviceName);
            Assert.Equal("National Instruments NI9237", new ForcePlateVersion2().MeasurementDeviceName);
        }

        [Fact]
        public void Versions_3_and_4_share_filter_parameters()
        {
            new PressurePadVersion3().GetDefaultFilterSettings(out var type3, out var params3);
            new PressurePadVersion4().GetDefaultFilterSettings(out var type4, out var params4);

            Assert.Equal(1, type3);
            Assert.Equal(1, type4);
            Assert.Equal(new[] { 200, 1308, 1, 0.03 }, params3);
            Assert.Equal(params3, params4);
        }
    }

    public class DualPressurePadLayoutTests
    {
        // Two 400 x 300 mm boards, 10 mm apart, 20 mm margin all round, 4 rows by 2 columns each.
        private static DualPressurePadLayout CreateLayout()
        {
            var margins = SIMargins.FromMillimeters(20, 20, 20, 20);
            return new DualPressurePadLayout(4, 2, SIDistance2D.FromMillimeters(400, 300), SIDistance.FromMillimeters(10), margins, margins);
        }

        [Fact]
        public void Right_pad_starts_one_pad_width_plus_the_gap_from_the_origin()
        {
            var layout = CreateLayout();

            Assert.Equal(410, layout.RightPadBounds.Left.Millimeters, 9);
            Assert.Equal(430, layout.RightPadSensitiveBounds.Left.Millimeters, 9);
            Assert.Equal(4, layout.Rows);
            Assert.Equal(4, layout.Columns);
            // The overall size runs to the right pad's right edge, so it includes the gap.
            Assert.Equal(810, layout.Size.X.Millimeters, 9);
        }

        [Fact]
        public void Cell_spacing_divides_one_sensitive_area()
        {
            var layout = CreateLayout();

            Assert.Equal(180, layout.CellSpacing.X.Millimeters, 9);
            Assert.Equal(65, layout.CellSpacing.Y.Millimeters, 9);
        }

        [Fact]
        public void Cells_are_counted_from_the_top_row_and_restart_on_the_right_pad()
        {
            var layout = CreateLayout();
            var cells = layout.CalculateCellBounds(true);

            // Row 0 is the top row: three cell heights above the sensitive area's bottom.
            Assert.Equal(20 + 3 * 65, cells[0, 0].Bottom.Millimeters, 9);
            Assert.Equal(20, cells[3, 0].Bottom.Millimeters, 9);
            Assert.Equal(20, cells[0, 0].Left.Millimeters, 9);
            // Column 2 is the first column of the right pad, so the gap lies before it.
            Assert.Equal(430, cells[0, 2].Left.Millimeters, 9);
            Assert.Equal(430 + 180, cells[0, 3].Left.Millimeters, 9);

            var withoutMargin = layout.CalculateCellBounds(false);
            Assert.Equal(410, withoutMargin[0, 2].Left.Millimeters, 9);
        }
    }
}
