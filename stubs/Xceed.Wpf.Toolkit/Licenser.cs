// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): the toolkit licence key holder.
using System;

namespace Xceed.Wpf.Toolkit
{
  public static class Licenser
  {
    private static string s_licenseKey = string.Empty;

    public static string LicenseKey
    {
      get
      {
        return s_licenseKey;
      }
      set
      {
        if( value == null )
          throw new ArgumentNullException( "LicenseKey" );

        s_licenseKey = value;
      }
    }
  }
}
