using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  /// <summary>
  /// Light theme dictionary: passes ColorModeEnum.Light, with or without an accent brush, to the
  /// shared toolkit base.
  /// </summary>
  public class ToolkitMetroLightThemeResourceDictionary : ToolkitMetroThemeResourceDictionaryBase
  {
    public ToolkitMetroLightThemeResourceDictionary() : base( ColorModeEnum.Light )
    {
    }

    public ToolkitMetroLightThemeResourceDictionary( System.Windows.Media.Brush accentBrush ) : base( accentBrush, ColorModeEnum.Light )
    {
    }
  }
}
