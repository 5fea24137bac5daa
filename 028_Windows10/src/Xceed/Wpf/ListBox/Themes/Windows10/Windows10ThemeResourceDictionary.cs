/*
 * Points this theme resource dictionary at one of two XAML style files in the Windows10 theme
 * assembly, choosing between them by the style usage mode.
 */
using System;

namespace Xceed.Wpf.ListBox.Themes.Windows10
{
  public class Windows10ThemeResourceDictionary : ThemeResourceDictionary
  {
    public Windows10ThemeResourceDictionary() : base()
    {
      this.AssignSource();
    }

    /// <summary>
    /// Runs the same source choice again when the base class calls it, so a changed StyleUsageMode
    /// loads the matching XAML file.
    /// </summary>
    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      string assemblyName = "Xceed.Wpf.ListBox.Themes.Windows10";

      // Any mode other than Implicit gets the explicit styles file.
      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        this.Source = new Uri( "/" + assemblyName + ";component/Windows10Theme/Windows10ThemeImplicitStyles.xaml", UriKind.Relative );
      }
      else
      {
        this.Source = new Uri( "/" + assemblyName + ";component/Windows10Theme/Windows10ThemeExplicitStyles.xaml", UriKind.Relative );
      }
    }
  }
}
