/*
 * Kinds of data change, including loaded items and loaded statistics.
 */
namespace Xceed.Wpf.Data
{
  public enum DataChangedAction
  {
    Add,
    Remove,
    Replace,
    ItemChanged,
    Reset,
    ItemsLoaded,
    StatLoaded
  }
}
