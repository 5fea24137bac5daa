/*
 * Tests of BalancePlateVersionDetector. It maps a BrisaVo pad identifier, or a known pad version
 * object, to a balance-plate model, and maps a model back to the firmware and product id that
 * simulate it. The round trips go through BrisaVoFirmwareIdentifierParser.IdFromDevice, so
 * building and parsing identifiers must stay in step.
 */
using MelraLin.Collect;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Collect.HardwareVersions;
using Xunit;

namespace MotionCatalyst.Tests.Collect
{
    /// <summary>
    /// The balance-plate model read from a BrisaVo pad identifier ("serial-firmware-product").
    /// </summary>
    public class BalancePlateVersionDetectorTests
    {
        private static PressurePadIdentifier BrisaVo(string id) => new(id, PressurePadDeviceType.BrisaVo);

        /// <summary>
        /// A product id of 0, or none at all, falls back to the firmware, with 7.00 the first value
        /// that gives BP3. Any other product id decides alone; for example, 2 gives BP3XL even on
        /// firmware 6.50, and 5 maps to no model.
        /// </summary>
        [Theory]
        [InlineData("100-6.50-0", BalancePlateVersionEnum.Bp1)]   // no product id: firmware below 7.0
        [InlineData("100-6.50", BalancePlateVersionEnum.Bp1)]     // product id missing altogether
        [InlineData("100-7.00-0", BalancePlateVersionEnum.BP3)]   // no product id: firmware 7.0 and later
        [InlineData("100-6.50-2", BalancePlateVersionEnum.BP3XL)] // a product id wins over the firmware
        [InlineData("100-7.00-1", BalancePlateVersionEnum.BP3s)]
        [InlineData("100-7.00-6", BalancePlateVersionEnum.Bp5)]
        [InlineData("100-7.00-11", BalancePlateVersionEnum.Plx)]
        [InlineData("100-7.00-16", BalancePlateVersionEnum.Plx)]
        [InlineData("100-7.00-12", BalancePlateVersionEnum.Plx38)]
        [InlineData("100-7.00-5", BalancePlateVersionEnum.Unknown)]
        public void The_model_follows_the_product_id_or_else_the_firmware(string id, BalancePlateVersionEnum expected)
        {
            // A null pad version leaves the identifier as the only input.
            Assert.Equal(expected, BalancePlateVersionDetector.DetectBalancePlateVersion(BrisaVo(id), null));
        }

        [Fact]
        public void A_known_pad_version_wins_over_the_identifier_and_other_pad_makes_are_unknown()
        {
            // The version object gives BP3s even though the identifier alone would give Bp1.
            Assert.Equal(BalancePlateVersionEnum.BP3s,
                BalancePlateVersionDetector.DetectBalancePlateVersion(BrisaVo("100-6.50-0"), new PressurePadVersion11_SensorEdge_BalancePlate3s()));
            // The same text that reads as BP3s for BrisaVo is Unknown when the device type is
            // Zebris.
            Assert.Equal(BalancePlateVersionEnum.Unknown,
                BalancePlateVersionDetector.DetectBalancePlateVersion(new PressurePadIdentifier("100-7.00-1", PressurePadDeviceType.Zebris), null));
        }

        [Theory]
        [InlineData(BalancePlateVersionEnum.Bp1)]
        [InlineData(BalancePlateVersionEnum.BP3)]
        [InlineData(BalancePlateVersionEnum.BP3s)]
        [InlineData(BalancePlateVersionEnum.BP3XL)]
        [InlineData(BalancePlateVersionEnum.Bp5)]
        [InlineData(BalancePlateVersionEnum.Plx)]
        [InlineData(BalancePlateVersionEnum.Plx38)]
        public void A_simulated_pad_identifier_reads_back_as_the_model_it_was_made_for(BalancePlateVersionEnum model)
        {
            BalancePlateVersionDetector.GetFirmwareAndProductIdForVersion(model, out var firmware, out var productId);

            // 42 fills the serial part of the built identifier.
            var id = BrisaVoFirmwareIdentifierParser.IdFromDevice(42, firmware, productId);

            Assert.Equal(model, BalancePlateVersionDetector.DetectBalancePlateVersion(id, null));
            // Of these models, only Bp1 allows download.
            Assert.Equal(model == BalancePlateVersionEnum.Bp1, BalancePlateVersionDetector.AllowsDownload(id));
        }

        [Fact]
        public void A_model_without_firmware_data_cannot_be_simulated()
        {
            // BP2 has no firmware and product id pair, so asking for one throws.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                BalancePlateVersionDetector.GetFirmwareAndProductIdForVersion(BalancePlateVersionEnum.BP2, out _, out _));
        }
    }
}
