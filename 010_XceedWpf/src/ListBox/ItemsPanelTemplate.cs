/*
 * A DataTemplate subtype that marks templates used to build the items panel.
 */
namespace Xceed.Wpf.ListBox
{
  public sealed class ItemsPanelTemplate : System.Windows.DataTemplate
  {
  }
}
