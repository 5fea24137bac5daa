/*
 * Contract for turning each player update passed to Process into an observable TimeLineState for
 * one time line, with an enable switch, clamps and a notice span.
 */
namespace MelraLin.TimeLine
{
    using System;
    using MelraLin.Utils.Attributes;
    using MelraLin.Utils.Rx;

    [ObsoleteWarning("Use new ITimeLineStateObserver2")]
    public interface ITimeLineStateObserver : IDisposable
    {
        Clamp ClampGlobal { get; set; }

        Clamp ClampLocal { get; set; }

        bool Enabled { get; set; }

        TimeSpan NotifyBeforeTime { get; set; }

        IObservableProperty<TimeLineState> State { get; }

        ITimeLine TimeLine { get; }

        void Process(TimeLinePlayerUpdate update);
    }
}
