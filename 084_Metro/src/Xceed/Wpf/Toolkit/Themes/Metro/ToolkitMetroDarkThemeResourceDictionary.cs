using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  /// <summary>
  /// Dark theme dictionary: passes ColorModeEnum.Dark, with or without an accent brush, to the
  /// shared toolkit base.
  /// </summary>
  public class ToolkitMetroDarkThemeResourceDictionary : ToolkitMetroThemeResourceDictionaryBase
  {
    public ToolkitMetroDarkThemeResourceDictionary() : base( ColorModeEnum.Dark )
    {
    }

    public ToolkitMetroDarkThemeResourceDictionary( System.Windows.Media.Brush accentBrush ) : base( accentBrush, ColorModeEnum.Dark )
    {
    }
  }
}
