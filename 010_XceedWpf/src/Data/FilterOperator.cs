/*
 * Names ten filter comparisons: equality, ordering, text matches and containment.
 */
namespace Xceed.Wpf.Data
{
  public enum FilterOperator
  {
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Contains,
    StartsWith,
    EndsWith,
    ContainedIn
  }
}
