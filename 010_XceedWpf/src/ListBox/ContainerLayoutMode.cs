/*
 * Public enum of four container layout modes: default, horizontal, vertical or floating.
 */
namespace Xceed.Wpf.ListBox
{
  public enum ContainerLayoutMode
  {
    Default,
    Horizontal,
    Vertical,
    Floating
  }
}
