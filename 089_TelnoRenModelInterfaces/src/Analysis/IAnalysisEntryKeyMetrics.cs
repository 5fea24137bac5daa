/*
 * An analysis entry for one take that publishes its activity, statistic list, busy state, result
 * code and the user's weight; the weight is nullable, so it may be unknown.
 */
using System;
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryKeyMetrics : IAnalysisEntry
{
	IObservable<ActivityEnum> Activity { get; }

	IObservableList<IBaseStatistic> Metrics { get; }

	IObservable<bool> IsBusy { get; }

	IObservable<string> AnalysisResultCode { get; }

    int TakeId { get; }

	IObservable<Mass?> UserWeight { get; }
}
