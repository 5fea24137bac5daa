/*
 * Public enum with three values: All, Item and GroupHeader.
 */
namespace Xceed.Wpf.ListBox
{
  public enum ConfigurationType
  {
    All,
    Item,
    GroupHeader
  }
}
