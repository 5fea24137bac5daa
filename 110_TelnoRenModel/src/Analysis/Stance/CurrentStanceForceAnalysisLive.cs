using System;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.State;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Provides live computation of current stance analysis from force sensor data streams.
/// Supports both legacy dual-plate sensor configurations and modern multi-plate configurations.
/// </summary>
public sealed class CurrentStanceForceAnalysisLive : ICurrentStanceAnalysisLive
{
    /// <summary>
    /// Gets an observable stream of the current stance analysis results.
    /// Emits updated stance calculations whenever new force sensor data is processed.
    /// </summary>
    public System.IObservable<Optional<IStanceSample>> CurrentStance => _currentStanceObs;

    /// <summary>
    /// Set once by whichever constructor runs; the three constructors differ only in how this
    /// stream is built.
    /// </summary>
    private readonly System.IObservable<Optional<IStanceSample>> _currentStanceObs;

    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentStanceForceAnalysisLive"/> class
    /// using live dual-plate force sensor data streams.
    /// </summary>
    /// <param name="dualForceSensorPlateVersion">Version information for the dual force sensor plate configuration.</param>
    /// <param name="deviceLayoutSetting">Device layout settings for stance analysis.</param>
    /// <param name="synchronizedForceData">Observable stream of synchronized force sensor data.</param>
    /// <param name="isLeftHandedObs">Observable stream indicating whether the player is left-handed.</param>
    public CurrentStanceForceAnalysisLive(
        DualForceSensorPlateVersion dualForceSensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting,
        IObservable<SynchronizedForceSamples> synchronizedForceData,
        IObservable<bool> isLeftHandedObs)
    {
        ArgumentNullException.ThrowIfNull(dualForceSensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        ArgumentNullException.ThrowIfNull(synchronizedForceData);
        ArgumentNullException.ThrowIfNull(isLeftHandedObs);

        // CombineLatest emits nothing until both force data and handedness have produced a value,
        // then recomputes the stance whenever either one changes.
        System.IObservable<Optional<IStanceSample>> resultStanceStream = synchronizedForceData
            .CombineLatest(isLeftHandedObs, (SynchronizedForceSamples result, bool isLeftHanded) =>
            {
                var stance = StanceAnalysisDualForce.TryStanceFromDualSample(result, dualForceSensorPlateVersion, deviceLayoutSetting, isLeftHanded);
                return stance;
            })
            .Where((IStanceSample stance) => stance != null)
            .ToOptional();

        _currentStanceObs = resultStanceStream;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentStanceForceAnalysisLive"/> class
    /// using live sensor plate version, activity, and student handedness data streams.
    /// This constructor determines stance analysis based on current activity settings and student configuration.
    /// </summary>
    /// <param name="sensorPlateVersion">Version information for the force sensor plate configuration.</param>
    /// <param name="sportActivityModel">Model containing current sport activity information.</param>
    /// <param name="activeStudentService">Service providing information about the current active student.</param>
    /// <param name="deviceLayoutSetting">Device layout settings for stance analysis.</param>
    public CurrentStanceForceAnalysisLive(
        ISensorPlateVersion sensorPlateVersion,
        ISportActivityModel sportActivityModel,
        IActiveStudentService activeStudentService,
        DeviceLayoutSetting deviceLayoutSetting)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        var activityObs = sportActivityModel.Activity;

        // Starts with the current student so that a value exists straight away, then follows
        // change events; with no student the foot length is zero.
        IObservable<Length> footLengthObs = Observable.Defer(() => Observable.Return(activeStudentService.ActiveStudent))
        .Concat(Observable.FromEvent<Student>(
            h => activeStudentService.ActiveStudentChanged += h,
            h => activeStudentService.ActiveStudentChanged -= h))
        .Select(v => v?.FootLength ?? Length.Zero);

        // A second, separate subscription to the same event. Handedness is false when there is no
        // student.
        IObservable<bool> isLeftHandedObs = Observable.Defer(() => Observable.Return(activeStudentService.ActiveStudent))
            .Concat(Observable.FromEvent<Student>(
                h => activeStudentService.ActiveStudentChanged += h,
                h => activeStudentService.ActiveStudentChanged -= h))
            .Select(v => v is { Handedness: Handedness.LeftHanded});


        // Force data plays no part here; the stance is recomputed only when the activity, foot
        // length or handedness changes.
        System.IObservable<IStanceSample> resultStanceStream = activityObs.CombineLatest(
            footLengthObs,
            isLeftHandedObs,
            (activity, footLength, isLeftHanded) => new { activity, footLength, isLeftHanded })
            .Select(v =>
            {
                // SINGLE-PLATE: Check for activity override
                IStanceSample overrideStance = StanceHelper.GetActivityOverrideStance(sensorPlateVersion, v.activity, v.footLength, v.isLeftHanded);
                // An activity-specific stance takes precedence over the full-plate default.
                if (overrideStance != null)
                    return overrideStance;

                // SINGLE-PLATE: Full force plate stance
                return StanceHelper.GetFullForcePlateStance(v.activity, v.isLeftHanded, deviceLayoutSetting, 30d);
            });
        _currentStanceObs = resultStanceStream.ToOptional();
    }
    /// <summary>
    /// Multi-plate variant. Unlike the dual-plate variant, null results are not filtered out before
    /// ToOptional.
    /// </summary>
    public CurrentStanceForceAnalysisLive(
        IMultiForceSensorPlateVersion multiForceSensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting,
        IObservable<SynchronizedForceSamples> synchronizedForceData,
        IObservable<bool> isLeftHandedObs)
    {
        ArgumentNullException.ThrowIfNull(multiForceSensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        ArgumentNullException.ThrowIfNull(synchronizedForceData);
        ArgumentNullException.ThrowIfNull(isLeftHandedObs);

        System.IObservable<Optional<IStanceSample>> resultStanceStream = synchronizedForceData
            .CombineLatest(isLeftHandedObs, (SynchronizedForceSamples result, bool isLeftHanded) =>
            {
                var stance = StanceAnalysisNForce.StanceFromNPlateSample(result, multiForceSensorPlateVersion, deviceLayoutSetting, isLeftHanded);
                return stance;
            }).ToOptional();

        _currentStanceObs = resultStanceStream;
    }
}
