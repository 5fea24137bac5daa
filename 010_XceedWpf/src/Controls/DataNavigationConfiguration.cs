using System.Collections;
using System.Windows;

namespace Xceed.Wpf.Controls
{
  /// <summary>
  /// Gives the keys a DataNavigationControl shows, one button per key, and the style and template
  /// of those buttons (none: the control's defaults).
  /// </summary>
  public abstract class DataNavigationConfiguration
  {
    public Style ItemContainerStyle { get; set; }

    public DataTemplate ItemTemplate { get; set; }

    public abstract IList GetKeys();
  }
}
