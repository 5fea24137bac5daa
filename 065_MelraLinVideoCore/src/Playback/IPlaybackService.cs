/*
 * Contract for shared playback state, observable through play availability, duration, time
 * resolution and timeline state, alongside the root group, player, observer and an on/off switch.
 */
using MelraLin.TimeLine;
using MelraLin.Utils.Rx;
using System;

namespace MelraLin.Video.Core.Playback;

public interface IPlaybackService
{
	IObservable<bool> CanPlay { get; }
	IObservableProperty<TimeSpan> Duration { get; }
	IObservableProperty<TimeSpan> Resolution { get; }
	IObservableProperty<TimeLineState> State { get; }
	ITimeLineGroup RootGroup { get; }
	TimeLinePlayer2 Player { get; }
	bool Enabled { get; set; }
	ITimeLineStateObserver2 Observer { get; }
}
