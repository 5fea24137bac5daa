/*
 * A playback entry tied to a sensor plate that exposes a live list of graph entries and a busy
 * flag.
 */
using System;
using System.Reactive.Disposables;
using DynamicData;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryGraphBase : IAnalysisEntryPlayback, IAnalysisEntrySensorPlate
{
	public IObservableList<IAnalysisEntryGraphEntry> Graphs { get; }

	public IObservable<bool> IsBusy { get; }
}
