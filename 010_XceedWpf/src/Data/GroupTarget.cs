/*
 * Names which group a fetch targets: current, previous, next, or both.
 */
namespace Xceed.Wpf.Data
{
  public enum GroupTarget
  {
    Current,
    Previous,
    Next,
    Both
  }
}
