/*
 * Runs live analysis over a set of sources between Start and Stop, publishing the running state,
 * layout drift failures, center-of-pressure and stance analysers, and batches of force samples for
 * single, dual and multiple plates.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisLiveModel : IDisposable
{
	INonBlockingObservable<bool> IsRunning { get; }
	IObservable<LiveAnalysisDriftFailure> DeviceLayoutDriftDetected { get; }
	LiveAnalysisDriftFailure CurrentDriftFailure { get; }
	IObservable<ICenterOfPressureAnalysisLive> CenterOfPressureAnalysis { get; }

	/// <summary>
	/// Takes the sources as one read-only collection, so the whole set is handed over at once.
	/// </summary>
	void Start(IReadOnlyCollection<IAnalysisLiveSource> sources);
	void Stop();

	IObservable<IReadOnlyList<ForceSample>> ForceDataObs { get; }

	IObservable<IReadOnlyList<SynchronizedDualForceSample>> DualForceDataObs { get; }

	IObservable<IReadOnlyList<SynchronizedNForceSample>> NForceDataObs { get; }

	IObservable<IStanceAnalyserLive> StanceAnalyser { get; }
}
