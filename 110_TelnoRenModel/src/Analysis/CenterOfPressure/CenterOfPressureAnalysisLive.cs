using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.CenterOfPressure;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

public sealed class CenterOfPressureAnalysisLive : ICenterOfPressureAnalysisLive
{
	private readonly Lock _syncRoot = new();
	private readonly INonBlockingObservable<Optional<ICenterOfPressureView>> _copView;
	private readonly DisposableGroup _cd;
	private bool _isDisposed;

	public DeviceLayoutSetting ActiveLayout { get; }
	public INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure => _copView;
	/// <summary>
	/// Always reports not busy, as a single value that then completes.
	/// </summary>
	public IObservable<bool> IsBusy => Observable.Return(false);

	public void Dispose()
	{
		// The lock keeps concurrent Dispose calls from disposing the group twice.
		using var _ = _syncRoot.EnterScope();
		if (_isDisposed) return;
		try
		{
			_cd.Dispose();
		}
		finally
		{
			// Set in finally so a throwing group still counts as disposed and is never disposed
			// again.
			_isDisposed = true;
		}
	}

	/// <summary>
	/// Emits only non-empty force batches, each paired with the latest phase stance; batches
	/// arriving before any stance is emitted are dropped.
	/// </summary>
	private static IObservable<(IReadOnlyList<SynchronizedForceSamples>, Optional<IStanceSample>)> ForceWithStance(
		IObservable<IReadOnlyList<SynchronizedForceSamples>> synchronizedForceData,
		IStanceAnalyserLive stanceAnalyserLive) =>
		synchronizedForceData
			.WhereNotNull()
			.Where(v => v.Any())
			.WithLatestFrom(stanceAnalyserLive.CurrentPhaseStance,
				(forceData, stance) => (forceData, stance));
}
