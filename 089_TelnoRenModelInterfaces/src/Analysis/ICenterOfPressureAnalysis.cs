/*
 * Publishes an optional center-of-pressure view through a non-blocking observable, plus a busy
 * flag.
 */
using System;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ICenterOfPressureAnalysis : IDisposable
{
	INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure { get; }
	IObservable<bool> IsBusy { get; }
}
