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
    // No transition reported yet (110 PressureDistributionModel skips such states); set by no player yet.
    NotInitialized = 3,
  }
}
