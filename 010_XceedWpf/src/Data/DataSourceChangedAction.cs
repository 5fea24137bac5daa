/*
 * Kinds of change a data source can report.
 */
namespace Xceed.Wpf.Data
{
  public enum DataSourceChangedAction
  {
    Add,
    Remove,
    Replace,
    ItemChanged,
    Reset
  }
}
