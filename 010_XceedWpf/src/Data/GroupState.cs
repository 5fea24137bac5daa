/*
 * Names a group's state: expanded, collapsed, or none.
 */
namespace Xceed.Wpf.Data
{
  public enum GroupState
  {
    Expanded,
    Collapsed,
    None
  }
}
