/*
 * Sets this dictionary's Source to the silver theme's implicit or explicit style XAML, chosen by
 * StyleUsageMode, both in the constructor and in the UpdateResources override.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.ListBox.Themes.Office2007
{
  public class Office2007SilverThemeResourceDictionary : ThemeResourceDictionary
  {
    public Office2007SilverThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.ListBox.Themes.Office2007";

      if (this.StyleUsageMode == StyleUsageMode.Implicit)
      {
        // The leading slash and ";component/" form a relative pack URI into the named assembly's
        // resources.
        this.Source = new Uri("/" + assemblyName + ";component/Office2007SilverTheme/Office2007SilverThemeImplicitStyles.xaml", UriKind.Relative);
      }
      else
      {
        this.Source = new Uri("/" + assemblyName + ";component/Office2007SilverTheme/Office2007SilverThemeExplicitStyles.xaml", UriKind.Relative);
      }
    }
  }
}
