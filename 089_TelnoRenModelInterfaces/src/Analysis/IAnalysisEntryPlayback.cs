/*
 * Base for playback entries, adding the timeline state and the duration as streams.
 */
using System;
using System.Reactive.Disposables;
using MelraLin.TimeLine;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPlayback : IAnalysisEntry
{
	IObservable<TimeLineState> State { get; }
	IObservable<TimeSpan> Duration { get; }
}
