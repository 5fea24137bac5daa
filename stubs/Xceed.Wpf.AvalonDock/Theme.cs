// Stand-in for Xceed.Wpf.AvalonDock (commercial WPF docking library): the theme base type.
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
  public abstract class Theme
  {
    public abstract Uri GetResourceUri();
  }
}
