/*
 * Shared members of the pressure-and-stance entries: the active device layout and sensor plate
 * version, optional center-of-pressure and pressure pad views, and the sport and activity as
 * streams.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPressureAndStanceBase : IAnalysisEntry
{
	DeviceLayoutSetting ActiveLayout { get; }

	ISensorPlateVersion SensorPlateVersion { get; }

	IObservable<Optional<ICenterOfPressureView>> CoPView { get; }

	IObservable<Optional<IPressurePadView>> PressurePadView { get; }

	IObservable<SportEnum> Sport { get; }
	IObservable<ActivityEnum> Activity { get; }
}
