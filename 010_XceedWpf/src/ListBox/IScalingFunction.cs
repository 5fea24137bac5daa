/*
 * Maps a percentage and two flags to a scaling factor.
 */
namespace Xceed.Wpf.ListBox
{
  internal interface IScalingFunction
  {
    double GetScalingFactor( int percentage, bool forcedInViewport, bool isGroupDataItem );
  }
}
