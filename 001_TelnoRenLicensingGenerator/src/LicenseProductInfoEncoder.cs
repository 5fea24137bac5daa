/*
 * Builds the comma-separated product-info string that later becomes a license key's payload, in a
 * fixed field order: version, updates-expiry date, license-type code, feature flags with camera
 * count, owner name, license expiry, then branding and products as integers. The guard checks
 * reject input that would break the comma layout or the single-digit camera field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v3.Dto;

namespace TelnoRen.Licensing.Generator
{
  public static class LicenseProductInfoEncoder
  {
    public static string EncodeProductInfo(ProductInfoDto productInfo)
    {
      // A comma here would add an extra field and shift every field after it.
      if (productInfo.OwnerName.Contains(","))
      {
        throw new ArgumentException("Owner name can not contain \",\"");
      }

      // The camera count is written as one digit inside the feature field, and values above 8 are
      // refused.
      if (productInfo.CameraCount > 8)
      {
        throw new ArgumentException("Camera count above 8 is not supported");
      }

      // Booleans become 1 or 0, so launch monitor on, high speed off and 4 cameras give
      // "1040000000". A null LicenseExpires falls back to the decoder's InfiniteExpireDate, and
      // dates use the invariant culture so the text does not depend on the machine's locale.
      var response = new List<string>() {
        productInfo.ProductVersion,
        productInfo.UpdatesExpire.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
        LicenseTypeToAddonFunctionString(productInfo.LicenseType),
        string.Format("{0}{1}{2}0000000", Convert.ToInt32(productInfo.LaunchMonitorSupport), Convert.ToInt32(productInfo.HighSpeedSupport), productInfo.CameraCount),
        productInfo.OwnerName,
        (productInfo.LicenseExpires ?? LicenseProductInfoDecoder.InfiniteExpireDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
      };

      // Enums are written as their underlying integer values.
      response.Add(string.Format("{0}", (int)productInfo.Branding));
      response.Add(string.Format("{0}", (int)productInfo.Products));

      return string.Join(",", response);
    }

    /// <summary>
    /// Online maps to "01" and trial to "02"; every other license type falls to "03".
    /// </summary>
    private static string LicenseTypeToAddonFunctionString(MotionCatalystLicense.LicenseType licenseType)
    {
      switch (licenseType)
      {
        case MotionCatalystLicense.LicenseType.online:
          return "01";
        case MotionCatalystLicense.LicenseType.trial:
          return "02";
        default:
          return "03";
      }
    }
  }
}
