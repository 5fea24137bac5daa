using System;
using System.Globalization;

namespace TelnoRen.Licensing.Core
{
    /// <summary>
    /// Reads the product info of a verified licence key: the comma-separated fields the key generator
    /// writes (LicenseProductInfoEncoder), in its fixed order: product version, updates expire,
    /// licence type code, flag field, owner, licence expires, branding, products. Keys without the
    /// last two fields leave branding and products at their defaults.
    /// </summary>
    public static class LicenseProductInfoDecoder
    {
        /// <summary>
        /// The licence expiry written into a key whose licence does not expire.
        /// </summary>
        public static readonly DateTime InfiniteExpireDate = DateTime.MaxValue.Date;

        private const string DateFormat = "MM/dd/yyyy";

        /// <summary>
        /// Throws FormatException when a field is missing or cannot be read.
        /// </summary>
        public static MotionCatalystLicense DecodeProductInfo(string productInfo)
        {
            if (productInfo == null)
            {
                throw new ArgumentNullException(nameof(productInfo));
            }

            var fields = productInfo.Split(',');
            if (fields.Length < 6 || fields.Length > 8)
            {
                throw new FormatException($"Product info has {fields.Length} fields, expected 6 to 8");
            }

            var license = new MotionCatalystLicense
            {
                ApplicationVersion = fields[0],
                UpdateExpires = ParseDate(fields[1]),
                Type = AddonFunctionStringToLicenseType(fields[2]),
                AddonFunctions = ParseFlags(fields[3]),
                Owner = fields[4],
                LicenseExpires = ParseDate(fields[5]),
            };

            if (fields.Length > 6)
            {
                license.Branding = (MotionCatalystLicense.LicenseSoftwareBranding)int.Parse(fields[6], NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            if (fields.Length > 7)
            {
                license.Products = (MotionCatalystLicense.LicenseProducts)int.Parse(fields[7], NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            return license;
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
        }

        private static MotionCatalystLicense.LicenseType AddonFunctionStringToLicenseType(string text)
        {
            // The generator writes "01" for online, "02" for trial and "03" for any other type.
            switch (text)
            {
                case "01":
                    return MotionCatalystLicense.LicenseType.online;
                case "02":
                    return MotionCatalystLicense.LicenseType.trial;
                case "03":
                    return MotionCatalystLicense.LicenseType.Evaluation;
                default:
                    throw new FormatException($"Unknown licence type code \"{text}\"");
            }
        }

        /// <summary>
        /// Flag field: launch monitor (0/1), high speed (0/1), camera count (one digit), then padding;
        /// "1030000000" is launch monitor, no high speed, 3 cameras.
        /// </summary>
        private static MotionCatalystLicense.AddonFunctionality ParseFlags(string text)
        {
            if (text.Length < 3 || !char.IsAsciiDigit(text[2]))
            {
                throw new FormatException($"Invalid flag field \"{text}\"");
            }

            return new MotionCatalystLicense.AddonFunctionality
            {
                LaunchMonitorSupport = ParseBit(text[0], text),
                HighSpeedSupport = ParseBit(text[1], text),
                CameraSupport = text[2] - '0',
            };
        }

        private static bool ParseBit(char c, string text)
        {
            switch (c)
            {
                case '0':
                    return false;
                case '1':
                    return true;
                default:
                    throw new FormatException($"Invalid flag field \"{text}\"");
            }
        }
    }
}
