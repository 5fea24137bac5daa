/*
 * Sets this resource dictionary's Source to the blue theme's XAML, picking the implicit or
 * explicit style file by StyleUsageMode on construction and on every UpdateResources call.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.Office2007
{
  public class Office2007BlueThemeResourceDictionary : ThemeResourceDictionary
  {
    public Office2007BlueThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyNamePrefix = "Xceed.Wpf.ListBox.Themes.Office2007";
      string assemblyName = assemblyNamePrefix + ".NET5";
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        // The "/Assembly;component/path" form is a WPF pack URI naming a XAML resource compiled
        // into the referenced assembly, so renaming that assembly breaks this path.
        this.Source = new Uri( "/" + assemblyName + ";component/Office2007BlueTheme/Office2007BlueThemeImplicitStyles.xaml" , UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component/Office2007BlueTheme/Office2007BlueThemeExplicitStyles.xaml" , UriKind.Relative );
      }
    }
  }
}
