/*
 * Turns live sensor data into a stream of centre-of-pressure views. The constructor picks one of
 * three pipelines from the sensor plate version: a single force plate with an optional pressure
 * pad, synchronized multi-plate force data, or a pressure pad alone. Each pipeline mixes in the
 * live stance, the phase stance and handedness, then asks the view factory for a view. Every
 * result goes through one lock-guarded method into a behaviour subject that consumers read as
 * CenterOfPressure. Dispose tears down the subscriptions and the subject together.
 */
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

	/// <summary>
	/// Starts with None, so a subscriber sees an empty value at once, before any device data
	/// arrives.
	/// </summary>
	private readonly System.Reactive.Subjects.BehaviorSubject<Optional<ICenterOfPressureView>> _copSubject = new(Optional<ICenterOfPressureView>.None);

	/// <summary>
	/// Live centre of pressure from the devices of the active sensor plate version: a single force
	/// plate (with the pressure pad if any), the synchronized plates of a dual or N force version,
	/// or the pressure pad alone when the version has no force plate. Without the needed devices
	/// nothing is subscribed and CenterOfPressure stays empty.
	/// </summary>
	public CenterOfPressureAnalysisLive(IActiveStudentService activeStudentService,
		IStanceAnalyserLive stanceAnalyserLive,
		IReadOnlyList<(AnalysisLiveSourcePressurePad Source, PressureDataViewLive View)> pressurePads,
		IReadOnlyList<(AnalysisLiveSourceForcePlate Source, ForcePlateDataViewLive View)> forcePlates,
		IObservable<IReadOnlyList<SynchronizedForceSamples>>? synchronizedForceData,
		DeviceLayoutSetting activeLayout,
		ISensorPlateVersion sensorPlateVersion,
		ICenterOfPressureViewFactory viewFactory)
	{
		ArgumentNullException.ThrowIfNull(activeStudentService);
		ArgumentNullException.ThrowIfNull(stanceAnalyserLive);
		ArgumentNullException.ThrowIfNull(sensorPlateVersion);
		ArgumentNullException.ThrowIfNull(viewFactory);

		_cd = new DisposableGroup();
		// The subject is disposed with the subscriptions, so Dispose ends the CenterOfPressure
		// stream as well.
		_cd.Add(_copSubject);
		ActiveLayout = activeLayout;
		_copView = _copSubject.CastToNonBlocking();

		// Handedness is an observable and is combined in every pipeline, so a change to it builds
		// a new view.
		var isLeftHanded = activeStudentService.GetActiveStudentLeftHanded();

		// Only the first pressure pad is used.
		var pressurePad = pressurePads?.FirstOrDefault() ?? default;
		if (pressurePads is { Count: > 1 }) Log.Analysis.Warn("Too many pressurepads, we only support one, using first only");
		// With no pad, Return emits one null and completes; CombineLatest keeps that last value,
		// so the force pipeline still runs.
		IObservable<IPressurePadView?> pressurePadObservable = pressurePad.View != null
			? Observable.FromEvent<IPressurePadView>(h => pressurePad.View.PressureView += h, h => pressurePad.View.PressureView -= h)
				.StartWith(default(IPressurePadView))
			: Observable.Return(default(IPressurePadView));

		if (sensorPlateVersion.ForcePlate != null)
		{
			// Dual versions are told apart from N versions inside the selector, per emission,
			// using the multiForce pattern result.
			if (sensorPlateVersion is not IMultiForceSensorPlateVersion multiForce)
			{
				// Single force plate, combined with the pressure pad when there is one.
				if (forcePlates == null || forcePlates.Count == 0) throw new ArgumentException("Missing force plate device");
				if (forcePlates.Count > 1) Log.Analysis.Warn($"Too many forceplates for this sensorplate version {sensorPlateVersion}, using first only");
				var forcePlate = forcePlates[0];
				// StartWith(null) gives CombineLatest a first value, so a view can be built before
				// the plate fires its first event.
				var forcePlateObservable = Observable.FromEvent<IForcePlateView?>(h => forcePlate.View.DataReceived += h, h => forcePlate.View.DataReceived -= h)
					.StartWith(default(IForcePlateView));

				_cd.Add(forcePlateObservable
					.CombineLatest(pressurePadObservable, stanceAnalyserLive.CurrentStance, stanceAnalyserLive.CurrentPhaseStance, isLeftHanded,
						(forcePlateView, pressurePadView, currentStance, phaseStance, leftHanded) =>
							viewFactory.CreateForceAndPressureAnalysisLive(forcePlateView, pressurePadView, currentStance.ValueOrDefault(), phaseStance.ValueOrDefault(), sensorPlateVersion, leftHanded))
					.WhereNotNull()
					.Subscribe(v => UpdateCopView(Optional.Some(v))));
				return;
			}

			// Dual and N force versions analyse the synchronized samples of their plates.
			if (forcePlates == null || forcePlates.Count == 0) throw new ArgumentException("Missing force plate devices");
			// Checked only here, because the single-plate and pad-only pipelines do not use these
			// inputs.
			if (synchronizedForceData == null) throw new ArgumentNullException(nameof(synchronizedForceData));
			if (activeLayout == null) throw new ArgumentNullException(nameof(activeLayout), "Failed to do multi force analysis because there is no active device layout");

			_cd.Add(ForceWithStance(synchronizedForceData, stanceAnalyserLive)
				.CombineLatest(isLeftHanded, (v, leftHanded) => sensorPlateVersion is IDualForceSensorPlateVersion dualForce
					? viewFactory.CreateDualForceAnalysisLive(v.Item2.ValueOrDefault(), dualForce, activeLayout, leftHanded, v.Item1)
					: viewFactory.CreateNForceAnalysisLive(v.Item2.ValueOrDefault(), multiForce, activeLayout, leftHanded, v.Item1))
				.Subscribe(UpdateCopView));
			return;
		}

		// Pressure pad only (versions without a force plate).
		if (pressurePad.View != null)
		{
			// With no layout the pad analysis is given an empty rectangle.
			var areaRect = activeLayout != null ? activeLayout.GetRectGlobalAllDevices(sensorPlateVersion) : RectWithUnits.Empty;
			_cd.Add(stanceAnalyserLive.CurrentStance
				.Where(v => v.HasValue)
				.CombineLatest(stanceAnalyserLive.CurrentPhaseStance, isLeftHanded,
					(stance, phaseStance, leftHanded) => viewFactory.CreatePressureAnalysisLive(sensorPlateVersion, phaseStance.ValueOrDefault(), new[] { stance.Value }, areaRect, leftHanded))
				.WhereNotNull()
				.Subscribe(v => UpdateCopView(Optional.Some(v))));
			return;
		}

		Log.Model.Warn("The required hardware devices (sensor plates) for the current sensor plate version are not available");
	}

	/// <summary>
	/// All pipelines end here. The lock keeps OnNext calls from overlapping, which Rx subjects
	/// require. The flag check stops an emission on a disposed BehaviorSubject, which would throw
	/// ObjectDisposedException.
	/// </summary>
	private void UpdateCopView(Optional<ICenterOfPressureView> copView)
	{
		using var _ = _syncRoot.EnterScope();
		if (_isDisposed) return;
		_copSubject.OnNext(copView);
	}

	public DeviceLayoutSetting ActiveLayout { get; }
	public INonBlockingObservable<Optional<ICenterOfPressureView>> CenterOfPressure => _copView;
	/// <summary>
	/// Emits a single false and completes.
	/// </summary>
	public IObservable<bool> IsBusy => Observable.Return(false);

	public void Dispose()
	{
		// Takes the same lock as UpdateCopView, so no emission can run while the subject is being
		// disposed.
		using var _ = _syncRoot.EnterScope();
		if (_isDisposed) return;
		try
		{
			_cd.Dispose();
		}
		finally
		{
			// Set in finally so that, even if disposal throws, later calls and emissions do
			// nothing instead of retrying.
			_isDisposed = true;
		}
	}

	/// <summary>
	/// Each non-empty force batch is paired with the latest phase stance. Force data drives the
	/// emissions, so a stance change alone emits nothing. Nothing comes out until the phase stance
	/// has emitted at least once.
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
