/*
 * Exposes the recorded data of one take: pressure and force views with their layouts, combined and
 * synchronized force, the sensor plate version, launch monitor data and handedness, with sport,
 * activity, user weight and foot length as streams.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.Utils.Rx;
using UnitsNet;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ITakeDataView : IDisposable
{
	public int TakeId { get; }

	public IPressurePadView PressurePad { get; }

	public ISensorPlateVersion SensorPlateVersion { get; }

	public INonBlockingObservable<SportEnum> Sport { get; }

	public INonBlockingObservable<ActivityEnum> Activity { get; }

	/// <summary>
	/// User weight is nullable, so a take may have no weight.
	/// </summary>
	public INonBlockingObservable<Mass?> UserWeight { get; }

	LaunchMonitorData LaunchMonitor { get; }

	IObservable<Length> PersonFootLength { get; }

	DeviceLayoutSetting DeviceLayout { get; }

	IReadOnlyList<IPressurePadView> PressureWithLayout { get; }

	IReadOnlyList<IForcePlateView> ForceWithLayout { get; }

    ICombinedForcePlateView CombinedForce { get; }

    bool IsLeftHanded { get; }

    ISynchronizedForcePlatesView SynchronizedForceView { get; }
}
