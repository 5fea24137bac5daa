/*
 * Resource dictionary that loads the DataGrid MaterialDesign styles, picking the implicit or
 * explicit style file from StyleUsageMode. It also keeps the toolkit and MaterialDesign themes
 * license keys in step. The constructor copies the toolkit key across when only that key is set,
 * then assigns Source.
 */
using System;
using System.Windows;
using Xceed.Wpf.Themes;

namespace Xceed.Wpf.DataGrid.Themes
{
  public class MaterialDesignResourceDictionary : ThemeResourceDictionary
  {
    public MaterialDesignResourceDictionary()
    {
      // An existing themes key is never overwritten here.
      if( ( string.IsNullOrEmpty( Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey ) )
      && ( !string.IsNullOrEmpty( Xceed.Wpf.Toolkit.Licenser.LicenseKey ) ) )
      {
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }

      this.AssignSource();
    }

    /// <summary>
    /// Reads only the toolkit key, but a set writes the same value to both keys.
    /// </summary>
    public override string LicenseKey
    {
      get
      {
        return Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }
      set
      {
        Xceed.Wpf.Toolkit.Licenser.LicenseKey = value;
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = value;
      }
    }

    /// <summary>
    /// When the base class calls this, Source is reassigned so it follows the current
    /// StyleUsageMode.
    /// </summary>
    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string uri_string = "Xceed.Wpf.DataGrid.Themes.MaterialDesign";
      uri_string += ".NET5";

      // Any mode other than Implicit falls through to the explicit style file.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + uri_string + ";component\\themes/MaterialDesign/ImplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
      else
      {
        this.Source = new Uri( "/" + uri_string + ";component\\themes/MaterialDesign/ExplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
    }
  }
}
