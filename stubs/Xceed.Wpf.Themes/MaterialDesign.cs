// Stand-in for Xceed.Wpf.Themes.MaterialDesign (commercial WPF theme library): its licence key holder and dictionary type.
using System;
using System.Windows;

namespace Xceed.Wpf.Themes.MaterialDesign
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

  public class MaterialDesignResourceDictionary : ResourceDictionary
  {
  }
}
