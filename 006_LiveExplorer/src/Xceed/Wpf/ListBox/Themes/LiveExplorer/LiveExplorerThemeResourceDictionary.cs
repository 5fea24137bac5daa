/*
 * Loads this theme's styles by pointing Source at a XAML file in a referenced assembly, choosing
 * the file by StyleUsageMode. The constructor sets it at once, and UpdateResources sets it again
 * so a change of mode swaps the loaded file.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.ListBox.Themes.LiveExplorer
{
  public class LiveExplorerThemeResourceDictionary : ThemeResourceDictionary
  {
    public LiveExplorerThemeResourceDictionary()
    {
      this.AssignSource();
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string source = "Xceed.Wpf.ListBox.Themes.LiveExplorer";
      // The assembly name becomes Xceed.Wpf.ListBox.Themes.LiveExplorer.NET5, used in the WPF
      // "/Assembly;component/path" relative URI form.
      source += ".NET5";

      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + source + ";component/LiveExplorerTheme/LiveExplorerThemeImplicitStyles.xaml",
                               UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + source + ";component/LiveExplorerTheme/LiveExplorerThemeExplicitStyles.xaml",
                               UriKind.Relative );
      }
    }
  }
}
