// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): the licence check its controls run
// when loaded. No key data ships with this stand-in, so no key is verified: the check fails for
// every key, and for none.
using System.ComponentModel;

namespace Xceed.Wpf.Toolkit
{
  public static class LicenseChecker
  {
    public static void CheckLicense()
    {
      if( string.IsNullOrEmpty( Licenser.LicenseKey ) )
        throw new LicenseException( typeof( Licenser ), null, "The Licenser.LicenseKey property must be set to a valid license key before the product is used." );

      throw new LicenseException( typeof( Licenser ), null, "The license key set in Licenser.LicenseKey is invalid." );
    }
  }
}
