/*
 * An analysis entry exposing a live list of statistics and a busy flag, without activity or weight
 * data.
 */
using System;
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryInternalKeyMetricsTable : IAnalysisEntry
{
	IObservableList<IBaseStatistic> Metrics { get; }

	IObservable<bool> IsBusy { get; }
}
