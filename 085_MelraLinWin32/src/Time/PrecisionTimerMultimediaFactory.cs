using System;
using TelnoRen.Utilities.Time;
using Vanara.PInvoke;

namespace MelraLin.Win32.Time;

  /// <summary>
  /// Builds a new PrecisionTimerMultimedia on each call and sets only its Period.
  /// </summary>
  public sealed class PrecisionTimerMultimediaFactory : IPrecisionTimerFactory
  {
    public IPrecisionTimerObs Create(TimeSpan period)
    {
      return new PrecisionTimerMultimedia
      {
        Period = period
      };
    }
  }
