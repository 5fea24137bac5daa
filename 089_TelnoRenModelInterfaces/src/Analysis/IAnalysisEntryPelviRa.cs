/*
 * An analysis entry for shaft fitting on one view port that publishes the current stage, an
 * optional shaft description and key metrics as a change set keyed by string.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPelviRa : IAnalysisEntry
{
	IObservable<ShaftFittingStageEnum> CurrentStage { get; }

	MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort ViewPort { get; }

	IObservable<Optional<PelviRaShaftDescription>> Shaft { get; }

	IObservable<IChangeSet<IBaseStatistic, string>> KeyMetrics { get; }

	/// <summary>
	/// Returns a Task, so the analysis run can be awaited.
	/// </summary>
	Task RunAnalysis();
}
