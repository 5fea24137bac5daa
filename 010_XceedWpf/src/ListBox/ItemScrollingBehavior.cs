/*
 * Public enum of item scrolling behaviors: deferred, immediate or pixel.
 */
namespace Xceed.Wpf.ListBox
{
  public enum ItemScrollingBehavior
  {
    Deferred,
    Immediate,
    Pixel
  }
}
