using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect
{
  /// <summary>
  /// Returns the frames that fall in the take-time window since the previous read, so repeated
  /// calls do not hand out a frame twice.
  /// </summary>
  public class TakeDriverHelper<TFrame>
    where TFrame : ITimeSample<TFrame>
  {
    public readonly ITakePlaybackDriver TakeDriver;
    private readonly Func<IEnumerable<TFrame>> _framesFunc;
    private TimeSpan? _lastReadTakeTime;

    public TakeDriverHelper(Func<IEnumerable<TFrame>> framesFunc, ITakePlaybackDriver takeDriver)
    {
      _framesFunc = framesFunc;
      TakeDriver = takeDriver ?? throw new ArgumentNullException("takeDriver");
    }

    public List<TFrame> GetFrames(IPrecisionClock clock)
    {
      if (TakeDriver == null)
        return new List<TFrame>();

      // Take time and system time are sampled together so the offset between them stays consistent
      // for this read.
      var nowTakeTime = TakeDriver.GetTime(clock);
      var nowSystemTime = clock.GetTimeSpan();
      var frames = _framesFunc.Invoke().ToList();

      // On the first read there is no previous window, so every frame at or before the current take
      // time is returned.
      if (_lastReadTakeTime == null)
      {
        _lastReadTakeTime = nowTakeTime;
        return frames.Where(f => f.Time <= nowTakeTime).ToList();
      }
      else
      {
        // Frame times are shifted from system time into take time, then kept within the window.
        // Example: last 10s, system 100s, take 12s, frame at 99s becomes 99-100+12 = 11s.
        var result = frames
          .Select(f => f.WithTime(f.Time - nowSystemTime + nowTakeTime))
          .Where(f => f.Time >= _lastReadTakeTime && f.Time <= nowTakeTime)
          .OrderBy(f => f.Time)
          .ToList();

        _lastReadTakeTime = nowTakeTime;
        return result;
      }
    }
  }
}
