/*
 * Internal four-value enum for an element change: added, removed, changed or none.
 */
namespace Xceed.Wpf.ListBox
{
  internal enum ChangeType
  {
    ElementAdded,
    ElementRemoved,
    ElementChanged,
    None
  }
}
