/*
 * Holds an old and a new size and decides whether that growth should invalidate layout for a given
 * container layout mode.
 */
using System.Windows;

namespace Xceed.Wpf.ListBox
{
  internal class CachedSizeChangedEventArgs : System.EventArgs
  {
    public CachedSizeChangedEventArgs( Size oldSize, Size newSize )
    {
      this.OldSize = oldSize;
      this.NewSize = newSize;
    }

    public Size OldSize { get; private set; }
    public Size NewSize { get; private set; }

    /// <summary>
    /// Horizontal checks only height growth, Vertical only width growth, and Floating checks both.
    /// Shrinking never returns true: in Vertical mode, 100x20 to 120x20 is true, but 100x20 to
    /// 100x40 is false.
    /// </summary>
    public bool ShouldInvalidateLayout( ContainerLayoutMode positioningContainerLayoutMode )
    {
      if( ( positioningContainerLayoutMode == ContainerLayoutMode.Horizontal ) || ( positioningContainerLayoutMode == ContainerLayoutMode.Floating ) )
      {
        if( this.NewSize.Height > this.OldSize.Height )
          return true;
      }

      if( ( positioningContainerLayoutMode == ContainerLayoutMode.Vertical ) || ( positioningContainerLayoutMode == ContainerLayoutMode.Floating ) )
      {
        if( this.NewSize.Width > this.OldSize.Width )
          return true;
      }

      return false;
    }
  }
}
