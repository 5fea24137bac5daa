/*
 * Public two-value enum: Selection or Unselection.
 */
namespace Xceed.Wpf.ListBox
{
  public enum SelectionType
  {
    Selection,
    Unselection
  }
}
