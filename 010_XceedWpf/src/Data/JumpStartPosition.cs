/*
 * Which side of the matched items a jump starts on.
 */
namespace Xceed.Wpf.Data
{
  public enum JumpStartPosition
  {
    Before,
    After
  }
}
