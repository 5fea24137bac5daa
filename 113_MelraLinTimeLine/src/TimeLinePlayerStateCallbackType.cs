namespace MelraLin.TimeLine
{
  /// <summary>
  /// Names the transition reported to callbacks, one for each player state.
  /// </summary>
  public enum TimeLinePlayerStateCallbackType
  {
    Stop,
    Pause,
    Start,
  }
}
