/*
 * Resource dictionary for the DataGrid's Material Design theme. It points Source at the implicit
 * or explicit styles XAML in the Xceed.Wpf.DataGrid.Themes.MaterialDesign assembly, depending on
 * StyleUsageMode. The source is set in the constructor and again whenever the base class calls
 * UpdateResources. The license key is kept in step between the Toolkit licenser and the Material
 * Design themes licenser.
 */
using Xceed.Wpf.Themes;
using Xceed.Wpf.Toolkit;
using System;
using System.Windows.Markup;

namespace Xceed.Wpf.DataGrid.Themes
{
  public class MaterialDesignResourceDictionary : ThemeResourceDictionary
  {
    public MaterialDesignResourceDictionary()
    {
      // Copies the Toolkit key only when the Material Design licenser has none, so a key already
      // set there is not overwritten.
      if( string.IsNullOrEmpty( Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey ) && !string.IsNullOrEmpty( Toolkit.Licenser.LicenseKey ) )
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = Toolkit.Licenser.LicenseKey;

      // Assign the source once at instantiation to make sure
      // it is visible for design-time.
      this.AssignSource();
    }

    #region LicenseKey Property

    public override string LicenseKey
    {
      get
      {
        return Toolkit.Licenser.LicenseKey;
      }
      set
      {
        // The setter writes both licensers, but the getter reads only the Toolkit one.
        Toolkit.Licenser.LicenseKey = value;
        Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = value;
      }
    }
    #endregion

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.DataGrid.Themes.MaterialDesign";

      // Any mode other than Implicit selects ExplicitStyles.xaml.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component\\themes/MaterialDesign/ImplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component\\themes/MaterialDesign/ExplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
    }
  }
}
