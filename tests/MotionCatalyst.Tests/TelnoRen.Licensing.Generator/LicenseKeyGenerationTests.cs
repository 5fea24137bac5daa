/*
 * TelnoRenLicenseEncryption.FromDefaults loads its parameters, yet throws a CryptographicException
 * when asked to sign one key or several, and it returns null when asked for zero keys.
 */
using System.Security.Cryptography;
using TelnoRen.Licensing.Generator;
using Xunit;

namespace MotionCatalyst.Tests.Licensing
{
    // The generator's built-in key data are placeholders: they read, but sign no key.
    public class LicenseKeyGenerationTests
    {
        [Fact]
        public void Placeholder_key_data_signs_no_key()
        {
            var encryption = TelnoRenLicenseEncryption.FromDefaults();

            Assert.False(encryption.Parameters.ShortSerialNo);
            Assert.ThrowsAny<CryptographicException>(() => encryption.EncodeLicenseKey("16.0,01/15/2030,01,1030000000,Owner,12/31/9999,0,1"));
            Assert.ThrowsAny<CryptographicException>(() => encryption.EncodeLicenseKeys("16.0,01/15/2030,01,1030000000,Owner,12/31/9999,0,1", 3));
        }

        [Fact]
        public void Zero_keys_gives_null()
        {
            // The product info here is not a readable licence string, yet a count of zero gives
            // null rather than an exception.
            Assert.Null(TelnoRenLicenseEncryption.FromDefaults().EncodeLicenseKeys("info", 0));
        }
    }
}
