/*
 * Kinds of source change: filtering, sorting or grouping, in that order.
 */
namespace Xceed.Wpf.Data
{
  public enum SourceChangedType
  {
    FilteringChanged,
    SortingChanged,
    GroupingChanged
  }
}
