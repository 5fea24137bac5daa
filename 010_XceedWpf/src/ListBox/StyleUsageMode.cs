/*
 * Public enum with two style usage modes: implicit or explicit.
 */
namespace Xceed.Wpf.ListBox
{
  public enum StyleUsageMode
  {
    Implicit,
    Explicit
  }
}
