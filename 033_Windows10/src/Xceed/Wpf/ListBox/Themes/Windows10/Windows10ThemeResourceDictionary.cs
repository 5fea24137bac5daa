/*
 * Points this theme dictionary at one of two XAML style files in a component assembly, chosen by
 * StyleUsageMode, both on construction and whenever the base class calls UpdateResources.
 */
using System;
using System.Windows;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox.Themes.Windows10
{
  public class Windows10ThemeResourceDictionary : ThemeResourceDictionary
  {
    public Windows10ThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyNamePrefix = "Xceed.Wpf.ListBox.Themes.Windows10" ;
      assemblyNamePrefix += ".NET5";

      // Only Implicit mode loads the implicit-styles file; any other mode value falls through to
      // the explicit-styles file.
      if (StyleUsageMode == StyleUsageMode.Implicit)
      {
        this.Source = new Uri( "/" + assemblyNamePrefix +";component/Windows10Theme/Windows10ThemeImplicitStyles.xaml", UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyNamePrefix +";component/Windows10Theme/Windows10ThemeExplicitStyles.xaml", UriKind.Relative );
      }
    }

  }
}
