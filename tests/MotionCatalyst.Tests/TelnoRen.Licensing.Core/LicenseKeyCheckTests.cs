/*
 * Checks that malformed, cut-short or altered licence keys and unreadable product-info strings are
 * refused. IsRefused runs a key through EncryptedLicenseProvider with the program's decryption
 * parameters and counts a null result, a CryptographicException or a FormatException as a refusal,
 * so each test only builds a key and asserts. WellFormedKey makes keys that read as text but fail
 * the check.
 */
using System.Security.Cryptography;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Infralution;
using Xunit;

namespace MotionCatalyst.Tests.Licensing
{
    // Keys are checked against the program's own key data (TelnoRenLicenseDecryption), as LicenseService does;
    // CryptographicException and FormatException are what LicenseService counts as "key not valid".
    public class LicenseKeyCheckTests
    {
        /// <summary>
        /// Joins 70 four-character groups with dashes, all 0A1B except the group at index 5, which
        /// is the given digit four times; with '7' that group reads 7777.
        /// </summary>
        private static string WellFormedKey(char digit) =>
            string.Join("-", Enumerable.Range(0, 70).Select(i => i == 5 ? new string(digit, 4) : "0A1B"));

        private static bool IsRefused(string key)
        {
            try
            {
                // A null result and the two exceptions below both count as refused, so a test
                // passes whichever way the provider rejects the key.
                return new EncryptedLicenseProvider().ValidateLicenseKey(TelnoRenLicenseDecryption.FromDefaults().ParametersXml, key) == null;
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                // Any other exception type is not caught, so it fails the test instead of counting
                // as a refusal.
                return true;
            }
        }

        [Theory]
        [InlineData('7')]
        [InlineData('8')]
        public void A_tampered_key_is_refused(char tamperedDigit)
        {
            Assert.True(IsRefused(WellFormedKey(tamperedDigit)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("0A1B")]
        public void An_empty_or_cut_short_key_is_refused(string key)
        {
            Assert.True(IsRefused(key));
        }

        [Theory]
        [InlineData("0A1B-XYZ1-0000")]
        [InlineData("0A1B-0A1")]
        [InlineData("not a key")]
        public void A_key_with_bad_format_is_refused(string key)
        {
            // DecodeFromText is asserted first so these keys are shown to fail at text decoding,
            // not only somewhere in the full check.
            Assert.Throws<FormatException>(() => LicenseUtilities.DecodeFromText(key));
            Assert.True(IsRefused(key));
        }

        /// <summary>
        /// Each case changes one thing in an otherwise readable string: the third field is 04, the
        /// fourth holds a letter, the date is written year-month-day, or the last three fields are
        /// missing.
        /// </summary>
        [Theory]
        [InlineData("16.0,01/15/2030,04,1030000000,Owner,12/31/9999,0,1")]
        [InlineData("16.0,01/15/2030,01,1X30000000,Owner,12/31/9999,0,1")]
        [InlineData("16.0,2030-01-15,01,1030000000,Owner,12/31/9999,0,1")]
        [InlineData("16.0,01/15/2030,01,1030000000,Owner")]
        public void Product_info_that_cannot_be_read_throws(string productInfo)
        {
            Assert.Throws<FormatException>(() => LicenseProductInfoDecoder.DecodeProductInfo(productInfo));
        }
    }
}
