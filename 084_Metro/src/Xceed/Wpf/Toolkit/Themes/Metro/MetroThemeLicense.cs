/*
 * License object for the Metro theme. CreateLicense builds and initializes one from a key and
 * turns an empty result into null. The Throw overrides supply the messages of the license
 * exceptions raised by the base class. AllowedVersions lists the product versions a key is checked
 * against.
 */
using System;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Licensing;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  internal class MetroThemeLicense : XceedLicense
  {

    /// <summary>
    /// Licenser.VerifyLicense creates a license only while its stored one is null, so a null result
    /// here means the next verification tries again.
    /// </summary>
    public static XceedLicense CreateLicense( string licenseKey, Type licenserType )
    {
      XceedLicense license = new MetroThemeLicense();
      license.Initialize( licenseKey, licenserType );

      // Tests the key the license holds after Initialize, not the argument; both null and zero
      // length yield null.
      if( ( license.LicenseKey == null ) || ( license.LicenseKey.Length == 0 ) )
      {
        return null;
      }

      return license;
    }

    /// <summary>
    /// Private, so instances come only from CreateLicense.
    /// </summary>
    private MetroThemeLicense()
    {
    }

    /// <summary>
    /// Each override raises a license exception tagged with LicenseeType; which one is used is
    /// decided by the base class.
    /// </summary>
    protected override void ThrowNoKeyInCodeAndRegistry()
    {
      ThrowException.ThrowLicenseException( this.LicenseeType, null, "The LicenseKey property of a Metro ResourceDictionary must be set to a valid license key. Please refer to the Licensing topic in the documentation for more information on this exception." );
    }

    protected override void ThrowKeyInvalid()
    {
      ThrowException.ThrowLicenseException( this.LicenseeType, null, "The license key used to license this Xceed product is invalid. The LicenseKey property of a Metro ResourceDictionary must be set to a valid license key before using this product. Please refer to the Licensing topic in the documentation for specific instructions on how to avoid this exception." );
    }

    protected override void ThrowKeyInvalidProductVersion()
    {
      ThrowException.ThrowLicenseException( this.LicenseeType, null, "The license key used to license this Xceed product does not match the current product. Please make sure that you are using a valid license key and are correctly licensing the product (as described in the Licensing topic of the documentation) and then recompile in order to avoid this exception." );
    }

    protected override void ThrowTrialKeyExpired()
    {
      ThrowException.ThrowLicenseException( this.LicenseeType, null, "You did not unlock this control with a license key; therefore you have been using Xceed Professional Themes for WPF in trial mode, which has now expired. You must set the LicenseKey property of a Metro ResourceDictionary with a valid license key. Please refer to the Licensing topic in the documentation for more information on this exception." );
    }

    /// <summary>
    /// Built anew on each read: one entry for the toolkit at "4.5" and one for the themes at 2.0,
    /// each passing the same version as both version arguments.
    /// </summary>
    protected override XceedLicense.ProductVersion[] AllowedVersions
    {
      get
      {
        LicenseProduct wpfToolkitProduct = LicenseProduct.WPFToolkit;
        LicenseProduct WpfThemesProduct = LicenseProduct.WpfThemes;
        VersionNumber wpfToolkitVersionNumber = new VersionNumber( "4.5" );
        VersionNumber themesVersionNumber = new VersionNumber( 2, 0 );

        ProductVersion[] allowedVersions =
      {
        new XceedLicense.ProductVersion( wpfToolkitProduct, wpfToolkitVersionNumber, wpfToolkitVersionNumber ),
        new XceedLicense.ProductVersion( WpfThemesProduct, themesVersionNumber, themesVersionNumber )
      };

        return allowedVersions;
      }
    }

    /// <summary>
    /// Reports the theme Licenser, the same type that Licenser passes to CreateLicense.
    /// </summary>
    protected override Type LicenseeType
    {
      get
      {
        return ( typeof( Xceed.Wpf.Toolkit.Themes.Metro.Licenser ) );
      }
    }
  }
}
