/*
 * Publishes an angular momentum view as a stream whose Optional may carry no view, and the
 * analysis is disposable.
 */
using System;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.Stance;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAngularMomentumAnalysis: IDisposable
{
	IObservable<Optional<AngularMomentumView>> AngularMomentum { get; }
}
