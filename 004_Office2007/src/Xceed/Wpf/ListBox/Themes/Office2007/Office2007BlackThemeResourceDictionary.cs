/*
 * Points this WPF resource dictionary at the black theme's XAML in the Office2007 themes assembly,
 * choosing the implicit or explicit style file from StyleUsageMode when constructed and again each
 * time UpdateResources runs.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.Office2007
{
  public class Office2007BlackThemeResourceDictionary : ThemeResourceDictionary
  {
    public Office2007BlackThemeResourceDictionary()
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
      // Any StyleUsageMode other than Implicit loads the explicit styles file, so a new mode value
      // would silently fall into that branch.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component/Office2007BlackTheme/Office2007BlackThemeImplicitStyles.xaml" , UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component/Office2007BlackTheme/Office2007BlackThemeExplicitStyles.xaml" , UriKind.Relative );
      }
    }
  }
}
