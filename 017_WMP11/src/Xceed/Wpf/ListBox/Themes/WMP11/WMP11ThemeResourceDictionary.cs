/*
 * Points a theme resource dictionary at one of two XAML files in the
 * Xceed.Wpf.ListBox.Themes.WMP11 assembly. It picks the implicit-styles or explicit-styles file
 * from StyleUsageMode when constructed and again each time UpdateResources runs.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.WMP11
{
  public class WMP11ThemeResourceDictionary : ThemeResourceDictionary
  {
    public WMP11ThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.ListBox.Themes.WMP11";
      // Any mode other than Implicit falls through to the explicit styles file.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component/WMP11Theme/WMP11ThemeImplicitStyles.xaml", UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component/WMP11Theme/WMP11ThemeExplicitStyles.xaml", UriKind.Relative );
      }
    }
  }
}
