/*
 * Turns the live motion-capture pose stream into a center-of-mass stream for one viewport, with no
 * aggregation across viewports. GetCenterOfMassStream combines the current frame pose with that
 * viewport's gender and weight settings and recalculates on every emission through
 * CalculateCenterOfMassFromPose. Each result is also written to a concurrent per-viewport map, so
 * GetCurrentCenterOfMass can return the latest value without subscribing. The returned stream is
 * lazy: nothing is calculated or stored until a caller subscribes. Dispose clears the stored
 * values and makes both public methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities;
using MotionCatalyst.Logging;
using System.Reactive.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Manages live COM computation for MotionCapture devices.
/// Pure COM computation - returns per-viewport streams without aggregation.
/// </summary>
public sealed class MotionCaptureCenterOfMassLiveModel : IMotionCaptureCenterOfMassLiveModel
{
    private readonly IMotionCaptureCoMSettingsModel _coMSettingsModel;
    private readonly IMotionCaptureCenterOfMassModel _centerOfMassModel;
    private readonly IMotionCaptureLiveModel _motionCaptureLiveModel;
    private bool _isDisposed;
    /// <summary>
    /// Holds the last calculated result per viewport, written only by the streams' side effect. A
    /// missing key means no stream for that viewport has emitted yet, and a null value means the
    /// last calculation was skipped or failed.
    /// </summary>
    private readonly ConcurrentDictionary<ViewPort, Length3?> _currentCenterOfMass = new();
    private readonly DisposableGroup _disposables = new();

    public MotionCaptureCenterOfMassLiveModel(
        IMotionCaptureCoMSettingsModel coMSettingsModel,
        IMotionCaptureCenterOfMassModel centerOfMassModel,
        IMotionCaptureLiveModel motionCaptureLiveModel)
    {
        this._coMSettingsModel = coMSettingsModel ?? throw new ArgumentNullException(nameof(coMSettingsModel));
        this._centerOfMassModel = centerOfMassModel ?? throw new ArgumentNullException(nameof(centerOfMassModel));
        this._motionCaptureLiveModel = motionCaptureLiveModel ?? throw new ArgumentNullException(nameof(motionCaptureLiveModel));
    }

    /// <summary>
    /// CombineLatest emits only after pose, gender and weight have each produced at least one
    /// value. After that, any one of them changing triggers a new calculation with the latest of
    /// the other two. The viewport is cast to the settings model's own ViewPort type for the two
    /// settings lookups.
    /// </summary>
    public IObservable<Length3?> GetCenterOfMassStream(ViewPort viewPort)
    {
        ObjectDisposedException.ThrowIf(this._isDisposed, nameof(MotionCaptureCenterOfMassLiveModel));

        Log.Video.Info($"Creating COM stream for ViewPort {viewPort}");

        // Create a stream that combines pose + COM for this viewport
        var com = Observable.CombineLatest(
                this._motionCaptureLiveModel.CurrentFramePose.Do(pose =>
                {
                    Log.Video.Debug($"CurrentFramePose data for {viewPort}: {pose?.JointPositions?.Count ?? 0} joints");
                }),
                this._coMSettingsModel.TryGetStudentGenderByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort),
                this._coMSettingsModel.TryGetStudentWeightByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort),
                (poseData, gender, weight) =>
                {
                    Log.Video.Debug($"COM calculation inputs for {viewPort}: PoseData={(poseData != null ? "present" : "null")}, Gender={gender}, Weight={weight?.Kilograms:F1}kg");
                    return this.CalculateCenterOfMassFromPose(viewPort, poseData, gender, weight);
                })
            .Do(com =>
            {
                // Nulls are stored too, so after a skipped calculation GetCurrentCenterOfMass
                // returns null rather than the older position.
                this._currentCenterOfMass[viewPort] = com;
            });

        return com;
    }

    /// <summary>
    /// Returns the latest COM snapshot for this viewport, or null if unavailable.
    /// </summary>
    public Length3? GetCurrentCenterOfMass(ViewPort viewPort)
    {
        ObjectDisposedException.ThrowIf(this._isDisposed, nameof(MotionCaptureCenterOfMassLiveModel));

        // A viewport with no entry and a viewport whose last result was null both come back as
        // null.
        return this._currentCenterOfMass.TryGetValue(viewPort, out var com) ? com : null;
    }

    /// <summary>
    /// Calculates COM for a single viewport with no aggregation.
    /// </summary>
    private Length3? CalculateCenterOfMassFromPose(
        ViewPort viewPort,
        PoseData? poseData,
        GenderEnum? gender,
        Mass? weight)
    {
        // Any exception is logged and turned into null, so one bad frame does not end the combined
        // stream with an error.
        try
        {
            // Early validation
            if (poseData?.JointPositions == null || poseData.JointPositions.Count == 0)
            {
                Log.Video.Trace($"COM calculation skipped for {viewPort} - no pose data available");
                return null;
            }

            // Both settings are required because the calculation needs the weight in kilograms and
            // the gender value.
            if (gender == null || weight == null)
            {
                Log.Video.Trace($"COM calculation skipped for {viewPort} - missing settings. Gender: {gender?.ToString() ?? "null"}, Weight: {weight?.Kilograms.ToString("F1") ?? "null"}kg");
                return null;
            }

            // Calculate COM
            var com = this._centerOfMassModel.Calculate(poseData.JointPositions, [], weight.Value.Kilograms, gender.Value);
            if (com == null)
            {
                return null;
            }

            // The calculated coordinates are taken as meters, so X = 0.5 becomes a Length of 0.5
            // m.
            var comResult = new Length3(
                Length.FromMeters(com.Value.X),
                Length.FromMeters(com.Value.Y),
                Length.FromMeters(com.Value.Z));

            Log.Video.Debug($"COM calculated successfully for {viewPort}: X={comResult.X.Meters:F3}, Y={comResult.Y.Meters:F3}, Z={comResult.Z.Meters:F3}");

            return comResult;
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Failed to calculate center of mass for {viewPort}");
            return null;
        }
    }

    public void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        this._disposables.Dispose();
        this._currentCenterOfMass.Clear();
        // The flag is set last, and a second Dispose call returns early at the top.
        this._isDisposed = true;
    }
}
