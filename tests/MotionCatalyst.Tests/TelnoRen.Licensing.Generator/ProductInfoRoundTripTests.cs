/*
 * Encodes ProductInfoDto values with LicenseProductInfoEncoder and decodes the text with
 * LicenseProductInfoDecoder, checking that every field comes back, that dates come out the same
 * under a non-English culture, and that the encoder rejects an owner containing a comma or a
 * camera count above eight.
 */
using System.Globalization;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v3.Dto;
using TelnoRen.Licensing.Generator;
using Xunit;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;

namespace MotionCatalyst.Tests.Licensing
{
    // The product info the maker's generator writes into a key must read back as the same licence.
    public class ProductInfoRoundTripTests
    {
        /// <summary>
        /// The first two arguments differ where the type is mapped on the way: online reads back as
        /// Regular, trial as Trial and Personal as Evaluation; the rows also cover 0, 3 and 8
        /// cameras, a null expiry and the Unknown product set.
        /// </summary>
        [Theory]
        [InlineData(LicenseType.online, LicenseType.Regular, true, false, 3, "2031-05-17", LicenseSoftwareBranding.Baseball, LicenseProducts.MotionCatalyst | LicenseProducts.LaunchMonitor)]
        [InlineData(LicenseType.trial, LicenseType.Trial, false, true, 8, null, LicenseSoftwareBranding.MotionCatalystOnly, LicenseProducts.TelnoRen)]
        [InlineData(LicenseType.Personal, LicenseType.Evaluation, false, false, 0, "2024-12-31", LicenseSoftwareBranding.GaldaRio, LicenseProducts.Unknown)]
        public void Encoded_product_info_decodes_to_the_same_licence(LicenseType type, LicenseType expectedType, bool launchMonitor, bool highSpeed,
            int cameras, string licenseExpires, LicenseSoftwareBranding branding, LicenseProducts products)
        {
            var info = new ProductInfoDto
            {
                ProductVersion = "16.2.1",
                UpdatesExpire = new DateTime(2030, 1, 15),
                LicenseType = type,
                LaunchMonitorSupport = launchMonitor,
                HighSpeedSupport = highSpeed,
                CameraCount = cameras,
                OwnerName = "Jane Coach Ltd",
                LicenseExpires = licenseExpires == null ? null : DateTime.Parse(licenseExpires, CultureInfo.InvariantCulture),
                Branding = branding,
                Products = products,
            };

            var license = LicenseProductInfoDecoder.DecodeProductInfo(LicenseProductInfoEncoder.EncodeProductInfo(info));

            Assert.Equal("16.2.1", license.ApplicationVersion);
            Assert.Equal(new DateTime(2030, 1, 15), license.UpdateExpires);
            Assert.Equal(expectedType, license.Type);
            Assert.Equal(launchMonitor, license.AddonFunctions.LaunchMonitorSupport);
            Assert.Equal(highSpeed, license.AddonFunctions.HighSpeedSupport);
            Assert.Equal(cameras, license.AddonFunctions.CameraSupport);
            Assert.Equal("Jane Coach Ltd", license.Owner);
            // A null expiry comes back as the decoder's InfiniteExpireDate, so the expected value
            // falls back to it.
            Assert.Equal(info.LicenseExpires ?? LicenseProductInfoDecoder.InfiniteExpireDate, license.LicenseExpires);
            Assert.Equal(branding, license.Branding);
            Assert.Equal(products, license.Products);
        }

        [Fact]
        public void Dates_are_written_the_same_in_every_culture()
        {
            var info = new ProductInfoDto { ProductVersion = "16.0", UpdatesExpire = new DateTime(2030, 1, 15), OwnerName = "Owner" };
            var previous = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes short dates day-first with dots, so an encoder that used the
                // current culture would not produce the month/day/year text asserted below.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var text = LicenseProductInfoEncoder.EncodeProductInfo(info);

                Assert.StartsWith("16.0,01/15/2030,", text);
                Assert.Equal(new DateTime(2030, 1, 15), LicenseProductInfoDecoder.DecodeProductInfo(text).UpdateExpires);
            }
            finally
            {
                // Restoring the culture keeps later tests on this thread from running under de-DE,
                // even when an assertion above throws.
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void Owner_with_a_comma_is_refused()
        {
            // The encoded text is comma-separated, so an owner with a comma is rejected with
            // ArgumentException.
            var info = new ProductInfoDto { OwnerName = "Smith, Jane", ProductVersion = "16.0" };

            Assert.Throws<ArgumentException>(() => LicenseProductInfoEncoder.EncodeProductInfo(info));
        }

        [Fact]
        public void More_than_eight_cameras_are_refused()
        {
            // Eight is accepted, as the round trip with 8 cameras shows; 9 throws.
            var info = new ProductInfoDto { OwnerName = "Owner", ProductVersion = "16.0", CameraCount = 9 };

            Assert.Throws<ArgumentException>(() => LicenseProductInfoEncoder.EncodeProductInfo(info));
        }
    }
}
