/*
 * The three states a timeline player can be in: stopped, paused or started.
 */
using MelraLin.Logging;

namespace MelraLin.TimeLine
{
  public enum TimeLinePlayerState
  {
    Stopped,
    Paused,
    Started,
  }
}
