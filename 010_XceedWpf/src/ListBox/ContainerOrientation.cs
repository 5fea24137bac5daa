/*
 * Public enum: containers have either no orientation or an orientation along a path.
 */
namespace Xceed.Wpf.ListBox
{
  public enum ContainerOrientation
  {
    None,
    OrientOnPath
  }
}
