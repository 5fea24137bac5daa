/*
 * Chooses whether a find looks for the first or the last match.
 */
namespace Xceed.Wpf.Data
{
  public enum FindPosition
  {
    First,
    Last
  }
}
