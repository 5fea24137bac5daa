/*
 * States with fixed numeric values; NotLoaded is the zero default.
 */
namespace MelraLin.Video.GUI.WPF;

public enum StateEnum
{
  NotLoaded = 0,
  Loading = 1,
  FailedToLoad = 2,
  Stopped = 3,
  Paused = 4,
  Playing = 5,
}
