/*
 * Maps a percentage and two flags to an opacity factor.
 */
namespace Xceed.Wpf.ListBox.PositioningFunction
{
  internal interface IOpacityFunction
  {
    double GetOpacityFactor( int percentage, bool forcedInViewport, bool isGroupDataItem );
  }
}
