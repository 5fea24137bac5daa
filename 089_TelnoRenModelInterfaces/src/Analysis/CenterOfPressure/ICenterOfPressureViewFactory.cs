/*
 * Builds center-of-pressure views for several sensor setups: dual force plates, multiple force
 * plates, force plus pressure, and pressure only, mostly in a live and a playback form. Live
 * builders take a current or phase stance sample, while playback builders take a phase stance
 * analysis result instead. The dual and multi force builders return an Optional, so callers must
 * handle a missing view, whereas the force-and-pressure and pressure-only builders return a view
 * directly. Every builder takes an isLeftHanded flag.
 */
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.Stance;

namespace TelnoRen.Model.Interfaces.Analysis.CenterOfPressure;

public interface ICenterOfPressureViewFactory
{
	/// <summary>
	/// Dual force builders take a dual-force plate version plus the device layout and the
	/// synchronized force samples.
	/// </summary>
	Optional<ICenterOfPressureView> CreateDualForceAnalysisLive(
		IStanceSample phaseStance,
		IDualForceSensorPlateVersion sensorPlateVersion,
		DeviceLayoutSetting deviceLayout,
		bool isLeftHanded,
		IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples);

	Optional<ICenterOfPressureView> CreateDualForceAnalysisPlayback(
		IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
		IDualForceSensorPlateVersion sensorPlateVersion,
		DeviceLayoutSetting deviceLayout,
		bool isLeftHanded,
		IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples);

	/// <summary>
	/// The two force-and-pressure overloads differ only in the list of stance samples, which the
	/// shorter one omits.
	/// </summary>
	ICenterOfPressureView CreateForceAndPressureAnalysis(
		ISensorPlateVersion sensorPlateVersion,
		IForcePlateView fpView,
		IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
		IReadOnlyList<IStanceSample> stanceAnalysisSamples,
		bool isLeftHanded);

	ICenterOfPressureView CreateForceAndPressureAnalysis(
		ISensorPlateVersion sensorPlateVersion
		, IForcePlateView fpView
		, IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
		bool isLeftHanded);

	ICenterOfPressureView CreateForceAndPressureAnalysisLive(
		IForcePlateView forcePlateView,
		IPressurePadView pressureView,
		IStanceSample currentStance,
		IStanceSample phaseStance,
		ISensorPlateVersion sensorPlateVersion,
		bool isLeftHanded);

	/// <summary>
	/// Pressure-only builders take an area rectangle from the geometry utilities, which the force
	/// builders do not.
	/// </summary>
	ICenterOfPressureView CreatePressureAnalysisLive(
		ISensorPlateVersion sensorPlateVersion,
		IStanceSample phaseStance,
		IReadOnlyList<IStanceSample> stanceData,
		TelnoRen.Utilities.Geometry.RectWithUnits areaRect,
		bool isLeftHanded);

	ICenterOfPressureView CreatePressureAnalysisPlayback(
		ISensorPlateVersion sensorPlateVersion,
		IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
		IReadOnlyList<IStanceSample> stanceData,
		TelnoRen.Utilities.Geometry.RectWithUnits areaRect,
		bool isLeftHanded);

	Optional<ICenterOfPressureView> CreateNForceAnalysisPlayback(
		IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
		IMultiForceSensorPlateVersion sensorPlateVersion,
		DeviceLayoutSetting deviceLayout,
		bool isLeftHanded,
		IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples);

	Optional<ICenterOfPressureView> CreateNForceAnalysisLive(
		IStanceSample phaseStance,
		IMultiForceSensorPlateVersion sensorPlateVersion,
		DeviceLayoutSetting deviceLayout,
		bool isLeftHanded,
		IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples);

}
