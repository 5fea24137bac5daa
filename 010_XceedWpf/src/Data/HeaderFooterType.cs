/*
 * Tells a header apart from a footer.
 */
namespace Xceed.Wpf.Data
{
  public enum HeaderFooterType
  {
    Header,
    Footer
  }
}
