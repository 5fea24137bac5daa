/*
 * Points this resource dictionary at the MaterialDesign Generic.xaml and keeps the theme's and the
 * toolkit's license keys in step. The constructor fills an empty theme key from the toolkit key
 * before setting Source, UpdateResources sets the same Source again, and setting LicenseKey writes
 * both stores.
 */
using System;
using Xceed.Wpf.Themes;
using Xceed.Wpf.Toolkit;

namespace Xceed.Wpf.AvalonDock.Themes.MaterialDesign
{
  public class MaterialDesignResourceDictionary : ThemeResourceDictionary
  {
    public MaterialDesignResourceDictionary()
    {
      // A theme key that is already set is never overwritten by the toolkit key.
      if( string.IsNullOrEmpty( Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey ) && !string.IsNullOrEmpty( Licenser.LicenseKey ) )
      {
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = Licenser.LicenseKey;
      }

      AssignSource();
    }

    public override string LicenseKey
    {
      get
      {
        return Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey;
      }

      set
      {
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = value;
        Licenser.LicenseKey = value;
      }
    }

    protected override void UpdateResources()
    {
      AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.AvalonDock.Themes.MaterialDesign";

      assemblyName += ".NET5";
      this.Source = new Uri( "/" + assemblyName + ";component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute );
    }
  }
}
