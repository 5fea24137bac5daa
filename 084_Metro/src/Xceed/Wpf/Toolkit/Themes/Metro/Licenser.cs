using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Utils.Exceptions;
using Xceed.Utils.Licensing;
using Xceed.Wpf.Toolkit;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  internal static class Licenser
  {
    // This dummy dependency object is used to check for design mode.
    private static DependencyObject DesignModeReferenceObject = new DependencyObject();
    private static XceedLicense _license = null;
    private static bool m_fullyUnlock = false;
    private static string _licenseKey = string.Empty;

    /// <summary>
    /// In design mode the licenser is fully unlocked, so VerifyLicense returns at once.
    /// </summary>
    static Licenser()
    {
      if( DesignerProperties.GetIsInDesignMode( DesignModeReferenceObject ) )
        Licenser.Unlock();
    }

    public static string LicenseKey
    {
      get
      {
        return _licenseKey;
      }
      set
      {
        // Null is rejected, but an empty string is accepted and passed on to CreateLicense.
        if( value == null )
          throw new ArgumentNullException( "LicenseKey" );

        // A license key already exist from the registry
        if( _license != null && _license.IsFromRegistry )
        {
          // A licence that came from the registry blocks setting the key in code.
          ThrowException.ThrowLicenseException( null, null, "The LicenseKey property of one of the Metro ResourceDictionary must be set to a valid license key before the product is used.  Please refer to the Licensing topic in the documentation for specific instructions on how to avoid this exception." );
        }

        // CreateLicense returns null for an empty resulting key, which lets a later VerifyLicense
        // retry with the toolkit key.
        _license = MetroThemeLicense.CreateLicense( value, typeof( Licenser ) );
        _licenseKey = value;
      }
    }

    internal static void Unlock()
    {
      m_fullyUnlock = true;
    }

    internal static void VerifyLicense()
    {
      // Once unlocked, no licence is ever created or checked.
      if( m_fullyUnlock )
        return;

      // If the license is not already created (from LicenseKey = or Registry)
      if( _license == null )
      {
        // Create one from the toolkit key (can be null)
        _license = MetroThemeLicense.CreateLicense( Xceed.Wpf.Toolkit.Licenser.LicenseKey, typeof( Licenser ) );
      }
    }

    /// <summary>
    /// Only runs when no licence exists yet, and swallows every exception thrown by VerifyLicense.
    /// </summary>
    internal static void VerifyLicenseDesignMode()
    {
      if( _license == null )
      {
        try
        {
          // In design mode the exceptions need to be silenced.
          // to avoid highlighting code with exceptions.
          Licenser.VerifyLicense();
        }
        catch
        {
        }
      }
    }

    internal static XceedLicense License
    {
      get
      {
        return _license;
      }
    }
  }
}
