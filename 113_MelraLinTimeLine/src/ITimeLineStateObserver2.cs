/*
 * Observer that can be switched on or off, publishes a TimeLineState as an observable property and
 * computes a global start under clamp modes.
 */
using MelraLin.Utils.Rx;
using System;

namespace MelraLin.TimeLine
{
  public interface ITimeLineStateObserver2 : IDisposable
  {
    bool Enabled { get; set; }
    IObservableProperty<TimeLineState> State { get; }
    TimeSpan GetGlobalStartForTimeLine(Clamp clampLocal, Clamp clampGlobal);
  }
}
