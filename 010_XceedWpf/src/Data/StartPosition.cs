/*
 * Start sides Before (value 0) and After (value 1), as declared.
 */
namespace Xceed.Wpf.Data
{
  public enum StartPosition
  {
    Before,
    After
  }
}
