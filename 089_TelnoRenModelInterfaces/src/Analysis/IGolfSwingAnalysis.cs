/*
 * Publishes optional golf swing facts, the swing phases and whether data exists, all as streams,
 * and the analysis is disposable.
 */
using System;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.Stance;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IGolfSwingAnalysis : IDisposable
{
	IObservable<Optional<GolfSwingFacts>> Facts { get; }
	IObservable<GolfSwingPhases> Phases { get; }
	IObservable<bool> HasData { get; }
}
