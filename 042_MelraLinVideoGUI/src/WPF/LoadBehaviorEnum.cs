/*
 * Two-value setting, Pause or Play, with Pause as the zero default.
 */
namespace MelraLin.Video.GUI.WPF;

public enum LoadBehaviorEnum
{
  Pause = 0,
  Play = 1,
}
