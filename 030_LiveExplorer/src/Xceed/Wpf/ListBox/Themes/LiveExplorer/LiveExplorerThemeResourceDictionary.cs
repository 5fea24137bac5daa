using System;
using System.Windows;

namespace Xceed.Wpf.ListBox.Themes.LiveExplorer
{
  public class LiveExplorerThemeResourceDictionary : ThemeResourceDictionary
  {
    //use the constructor to assign the source based on the selected style
    public LiveExplorerThemeResourceDictionary()
    {
      //using AssignSource method because
      //it has the same code as required to assign the source to the base class    

      AssignSource();
    }

    /// <summary>
    /// Rerun when the style usage mode changes so Source always points at the file matching the
    /// current mode.
    /// </summary>
    protected override void UpdateResources()
    {
      AssignSource();
    }

    private void AssignSource()
    {
      // The component URIs must name the assembly that holds the XAML files; renaming that
      // assembly breaks both paths.
      string assemblyName = "Xceed.Wpf.ListBox.Themes.LiveExplorer";

      // Any mode other than Implicit loads the explicit styles.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component/LiveExplorerTheme/LiveExplorerThemeImplicitStyles.xaml", UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component/LiveExplorerTheme/LiveExplorerThemeExplicitStyles.xaml", UriKind.Relative );
      }

    }
  }
}
