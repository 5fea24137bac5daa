/*
 * Sort order choices: None, Ascending (value 1) or Descending (value 2).
 */
namespace Xceed.Wpf.Data
{
  public enum SortDirection
  {
    None,
    Ascending,
    Descending
  }
}
