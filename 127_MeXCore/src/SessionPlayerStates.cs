/*
 * Player modes: idle, replay or record, each of the latter pausable.
 */
namespace MeXCore
{
  public enum SessionPlayerStates
  {
    Idle,
    Replay,
    PausedReplay,
    Record,
    PausedRecording
  }
}
