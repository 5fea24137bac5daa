/*
 * Public read-only pair of orientations: the layout orientation of the view and its scroll
 * orientation.
 */
using System.Windows.Controls;

namespace Xceed.Wpf.ListBox
{
  public interface IOrientedView
  {
    Orientation Orientation { get; }
    Orientation ScrollOrientation { get; }
  }
}
