/*
 * A playback analysis entry that adds golf swing facts, which may be absent, and the golf swing
 * phases as streams.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryGolfSwingDynamics : IAnalysisEntryPlayback
{
	IObservable<Optional<GolfSwingFacts>> GolfSwingFacts { get; }
	IObservable<GolfSwingPhases> GolfSwingPhases { get; }
}
