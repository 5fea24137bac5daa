/*
 * Maps a percentage and two flags to an integer z-index.
 */
namespace Xceed.Wpf.ListBox.PositioningFunction
{
  internal interface IZIndexFunction
  {
    int GetZIndex( int percentage, bool forcedInViewport, bool isGroupDataItem );
  }
}
