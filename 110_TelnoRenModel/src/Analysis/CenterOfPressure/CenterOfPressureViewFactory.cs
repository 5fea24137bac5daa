/*
 * Builds center-of-pressure views by handing each request straight to one of four static
 * analyzers: dual-force, N-force, force-and-pressure or pressure-only. Each family has a playback
 * path, which takes a phase stance analysis result, and a live path, which takes a single phase
 * stance sample. Dual-force and N-force results are wrapped in Optional, while force-and-pressure
 * and pressure-only views are returned as the analyzer gives them. The factory holds no state, so
 * its methods can be called in any order.
 */
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.CenterOfPressure;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

public sealed class CenterOfPressureViewFactory : ICenterOfPressureViewFactory
{
    /// <summary>
    /// Reorders the arguments into the analyzer's order, with the sensor plate version first, and
    /// wraps the playback result in Optional.
    /// </summary>
    public Optional<ICenterOfPressureView> CreateDualForceAnalysisPlayback(IPhaseStanceAnalysisResult phaseStanceAnalysisResult, IDualForceSensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout, bool isLeftHanded, IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples)
    {
        return Optional<ICenterOfPressureView>.Create(
            CenterOfPressureAnalysisDualForce.AnalyzePlayback(
                sensorPlateVersion,
                synchronizedForceSamples,
                phaseStanceAnalysisResult,
                deviceLayout,
                isLeftHanded));
    }

    /// <summary>
    /// Live counterpart of the method above: it takes the current phase stance sample instead of a
    /// full phase stance analysis result, and wraps the result the same way.
    /// </summary>
    public Optional<ICenterOfPressureView> CreateDualForceAnalysisLive(IStanceSample phaseStance, IDualForceSensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout, bool isLeftHanded, IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples)
    {
        return Optional<ICenterOfPressureView>.Create(
            CenterOfPressureAnalysisDualForce.AnalyzeLive(
                sensorPlateVersion,
                synchronizedForceSamples,
                phaseStance,
                deviceLayout,
                isLeftHanded));
    }

    /// <summary>
    /// Passes the per-sample stance list through unchanged; the overload below supplies an empty
    /// list when there are no stance samples.
    /// </summary>
    public ICenterOfPressureView CreateForceAndPressureAnalysis(ISensorPlateVersion sensorPlateVersion, IForcePlateView fpView, IPhaseStanceAnalysisResult phaseStanceAnalysisResult, IReadOnlyList<IStanceSample> stanceAnalysisSamples
        , bool isLeftHanded)
    {
        return CenterOfPressureAnalysisForceAndPressure.AnalyzePlayback(
            sensorPlateVersion,
            fpView,
            phaseStanceAnalysisResult,
            stanceAnalysisSamples,
            isLeftHanded);
    }

    public ICenterOfPressureView CreateForceAndPressureAnalysis(ISensorPlateVersion sensorPlateVersion, IForcePlateView fpView, IPhaseStanceAnalysisResult phaseStanceAnalysisResult, bool isLeftHanded)
    {
        // Calls the overload above with an empty stance-sample list.
        return CreateForceAndPressureAnalysis(sensorPlateVersion, fpView, phaseStanceAnalysisResult, [], isLeftHanded);
    }

    /// <summary>
    /// Live force-and-pressure analysis takes both the current stance and the phase stance,
    /// together with the force plate and pressure pad views.
    /// </summary>
    public ICenterOfPressureView CreateForceAndPressureAnalysisLive(IForcePlateView forcePlateView, IPressurePadView pressureView, IStanceSample currentStance, IStanceSample phaseStance, ISensorPlateVersion sensorPlateVersion, bool isLeftHanded)
    {
        return CenterOfPressureAnalysisForceAndPressure.AnalyzeLive(
            forcePlateView,
            pressureView,
            currentStance,
            phaseStance,
            sensorPlateVersion,
            isLeftHanded);
    }

    /// <summary>
    /// The area rectangle and stance data go to the pressure analyzer unchanged, and the view it
    /// builds is returned without wrapping.
    /// </summary>
    public ICenterOfPressureView CreatePressureAnalysisLive(ISensorPlateVersion sensorPlateVersion, IStanceSample phaseStance, IReadOnlyList<IStanceSample> stanceData, RectWithUnits areaRect, bool isLeftHanded)
    {
        return CenterOfPressureAnalysisPressure.AnalyzeLive(
            sensorPlateVersion,
            phaseStance,
            stanceData,
            areaRect,
            isLeftHanded);
    }

    public ICenterOfPressureView CreatePressureAnalysisPlayback(
        ISensorPlateVersion sensorPlateVersion,
        IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
        IReadOnlyList<IStanceSample> stanceData,
        RectWithUnits areaRect,
        bool isLeftHanded)
    {
        return CenterOfPressureAnalysisPressure.AnalyzePlayback(
            sensorPlateVersion,
            phaseStanceAnalysisResult,
            stanceData,
            areaRect,
            isLeftHanded);
    }

    /// <summary>
    /// Follows the dual-force playback path but takes an IMultiForceSensorPlateVersion and calls
    /// the N-force analyzer.
    /// </summary>
    public Optional<ICenterOfPressureView> CreateNForceAnalysisPlayback(IPhaseStanceAnalysisResult phaseStanceAnalysisResult, IMultiForceSensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout, bool isLeftHanded, IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples)
    {
        return Optional<ICenterOfPressureView>.Create(CenterOfPressureAnalysisNForce.AnalyzePlayback(
            sensorPlateVersion,
            synchronizedForceSamples,
            phaseStanceAnalysisResult,
            deviceLayout,
            isLeftHanded));
    }

    /// <summary>
    /// Live N-force path; like the dual-force live path, it takes a single phase stance sample and
    /// wraps the result in Optional.
    /// </summary>
    public Optional<ICenterOfPressureView> CreateNForceAnalysisLive(IStanceSample phaseStance, IMultiForceSensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout, bool isLeftHanded, IReadOnlyList<SynchronizedForceSamples> synchronizedForceSamples)
    {
        return Optional<ICenterOfPressureView>.Create(
            CenterOfPressureAnalysisNForce.AnalyzeLive(
                sensorPlateVersion,
                synchronizedForceSamples,
                phaseStance,
                deviceLayout,
                isLeftHanded));
    }
}
