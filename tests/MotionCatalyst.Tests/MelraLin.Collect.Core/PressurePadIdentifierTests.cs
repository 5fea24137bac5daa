/*
 * Tests how pressure pad identifiers are written to and read back from text, and how a zero-set
 * result becomes a calibration outcome. PressurePadIdentifier has a string form built from its
 * numeric type and its identifier. BrisaVoFirmwareIdentifierParser builds ids from serial,
 * firmware and product, joins several pads into one id and splits it back.
 * PressurePadIdentifierBodiTrak packs a grid and a size into a T7 id. Each parser refuses ids of
 * another type than its own.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using TelnoRen.Collect.HardwareVersions;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class PressurePadIdentifierTests
    {
        [Fact]
        public void String_id_round_trips_with_the_numeric_type()
        {
            var id = new PressurePadIdentifier("A.7", PressurePadDeviceType.T7);

            // The numeric type value comes first, then a dot, then the identifier. "A.7" contains
            // a dot itself and still round trips, so reading splits at the first dot.
            Assert.Equal("3.A.7", id.ToStringId());
            Assert.Equal(id, PressurePadIdentifier.FromStringId(id.ToStringId()));
        }

        [Fact]
        public void String_id_without_a_type_is_refused()
        {
            // Whitespace alone gives null, while text without a dot throws.
            Assert.Null(PressurePadIdentifier.FromStringId(" "));
            Assert.Throws<ArgumentException>(() => PressurePadIdentifier.FromStringId("nodot"));
        }

        [Fact]
        public void BrisaVo_id_gives_serial_firmware_and_product()
        {
            var id = BrisaVoFirmwareIdentifierParser.IdFromDevice(1234, 1.5, 7);

            // Firmware is written with two decimals (1.5 as 1.50) between serial and product.
            Assert.Equal("1234-1.50-7", id.Identifier);
            Assert.Equal((1234, 1.5, 7), BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(id));
        }

        [Fact]
        public void Only_BrisaVo_ids_are_parsed()
        {
            var id = new PressurePadIdentifier("1234-1.50-7", PressurePadDeviceType.Zebris);

            // The text is a valid id for the parser, so the refusal comes from the device type
            // alone.
            Assert.Throws<ArgumentException>(() => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(id));
        }

        [Fact]
        public void Combined_id_sorts_the_serials_and_splits_back()
        {
            var combined = BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(34, 1.5, 7),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(12, 1.5, 7));

            // Serials 34 and 12 come out as 12_34: ascending, joined by an underscore, with the
            // shared firmware and product written once.
            Assert.Equal("12_34-1.50-7", combined.Identifier);
            Assert.True(BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(combined, out var parts));
            Assert.Equal(new[] { "12-1.50-7", "34-1.50-7" }, parts.Select(p => p.Identifier));
        }

        [Fact]
        public void Pads_of_different_firmware_are_not_combined()
        {
            // Combining needs the same firmware on every pad, so 1.5 against 1.6 throws.
            Assert.Throws<ArgumentException>(() => BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(34, 1.5, 7),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(12, 1.6, 7)));
        }

        [Fact]
        public void A_single_pad_id_is_not_split()
        {
            Assert.False(BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(12, 1.5, 7), out var parts));
            // On false the out list is empty, not null.
            Assert.Empty(parts);
        }

        [Fact]
        public void BodiTrak_id_carries_grid_and_size_and_is_read_from_the_end()
        {
            var id = PressurePadIdentifierBodiTrak.ToIdentifier("SN_7", 16, 32, 500, 600);

            Assert.Equal(PressurePadDeviceType.T7, id.Type);
            Assert.True(PressurePadIdentifierBodiTrak.FromIdentifier(id, out var serial, out var columns, out var rows, out var height, out var width));
            // The out parameters come as columns, rows, height, width, while ToIdentifier took
            // rows, columns, width, height, so the tuple is reordered for the comparison. The
            // serial's own underscore does not disturb the reading.
            Assert.Equal(("SN_7", 16, 32, 500, 600), (serial, rows, columns, width, height));
            // The size's X is the width, 500 mm, compared to nine decimals.
            Assert.Equal(500, PressurePadIdentifierBodiTrak.TryGetSize(id)!.Value.X.Millimeters, 9);
        }

        [Fact]
        public void Other_ids_are_not_BodiTrak_ids()
        {
            // Text of the same shape under another device type is refused, and a T7 id without the
            // size part gives no size.
            Assert.False(PressurePadIdentifierBodiTrak.FromIdentifier(new PressurePadIdentifier("SN_16x32_500x600", PressurePadDeviceType.BrisaVo), out _, out _, out _, out _, out _));
            Assert.Null(PressurePadIdentifierBodiTrak.TryGetSize(new PressurePadIdentifier("SN_16x32", PressurePadDeviceType.T7)));
        }

        [Theory]
        [InlineData(ZeroSetResultType.OK, true)]
        [InlineData(ZeroSetResultType.Skipped, false)]
        [InlineData(ZeroSetResultType.FailedLoadDetectedByConstraints, false)]
        public void Only_an_OK_zero_set_is_a_successful_calibration(ZeroSetResultType result, bool success)
        {
            var id = new PressurePadIdentifier("pad", PressurePadDeviceType.BrisaVo);

            // The third argument is left null; success depends on the zero-set result alone.
            var calibration = new CalibrationResultPressurePad(id, result, null);

            Assert.Equal(success, calibration.IsSuccess);
            // The device type name is the enum member's name.
            Assert.Equal("BrisaVo", calibration.DeviceTypeName);
        }
    }
}
