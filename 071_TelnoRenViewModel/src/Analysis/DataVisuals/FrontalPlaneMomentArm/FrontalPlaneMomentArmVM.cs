using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Length = UnitsNet.Length;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;

/// <summary>
/// Draws the frontal-plane moment arm: the perpendicular from the centre of mass to the force's
/// line of action, that line itself, and a signed distance label. Nothing is drawn until
/// calibration results exist and the settings allow it.
/// </summary>
public sealed class FrontalPlaneMomentArmVM : DataVisualsBaseVM, IFrontalPlaneMomentArmVM
{
    private readonly IObservable<ForceVectorData> _forceDataStream;
    private readonly IForceVectorSettingsModel _settingsModel;
    private readonly ISchedulers _schedulers;
    private readonly ICalibrationViewPortVM _calibrationViewPortVM;
    private readonly IMotionCaptureViewPortVM _motionCaptureViewPortVM;
    private readonly MomentArmVisualGroup _momentArmVisuals;
    private readonly ObservableAsPropertyHelper<bool> _isVisibleProp;
    private bool _isDisposed;
    private readonly DisposableGroup _subscriptions = new DisposableGroup();

    public FrontalPlaneMomentArmVM(IObservable<ForceVectorData> forceDataStream, IForceVectorSettingsModel settingsModel,
        ISchedulers schedulers, ICalibrationViewPortVM calibrationViewPortVM, DataVisualViewIdentifier identifier,
        IMotionCaptureViewPortVM motionCaptureViewPortVM = null)
        : base(identifier)
    {
        _forceDataStream = forceDataStream ?? throw new ArgumentNullException(nameof(forceDataStream));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _calibrationViewPortVM = calibrationViewPortVM ?? throw new ArgumentNullException(nameof(calibrationViewPortVM));
        // Optional; without a motion capture view port there is no centre of mass, so every frame
        // hides the visuals and the label keeps its default font size.
        _motionCaptureViewPortVM = motionCaptureViewPortVM;

        // Create single group of moment arm visuals
        _momentArmVisuals = new MomentArmVisualGroup();

        // Subscribe to font scaling
        _calibrationViewPortVM.CalibrationResults
            .Where(res => res != null)
            .Take(1)
            .Subscribe(_ =>
            {
                // Font size is set once, from the first non-null calibration result, using the
                // view port's visual scale at that moment; later scale changes are not picked up.
                if (_motionCaptureViewPortVM != null)
                {
                    _momentArmVisuals.DistanceLabel.UpdateFontSize(_motionCaptureViewPortVM.VisualScale, 0.75);
                }
            }).AddTo(_subscriptions);

        // Set up the main data pipeline
        SetupDataPipeline();

        // Create visibility property - consolidates all visibility logic
        _isVisibleProp = Observable.CombineLatest(
                _settingsModel.CanShowMomentArm,
                calibrationViewPortVM.CalibrationCompleteObs,
                (canShow, calibrationComplete) => canShow && calibrationComplete
            )
            .ToProperty(this, vm => vm.IsVisible)
            .AddTo(_subscriptions);

        // Handle visibility updates to the entire container
        this.WhenAnyValue(vm => vm.IsVisible)
            .DistinctUntilChanged()
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(isVisible =>
            {
                // Visibility is pushed to the view through this event on the UI dispatcher, so a
                // handler that attaches after the first value misses it until IsVisible changes
                // again.
                UpdateModelVisual3DVisibility?.Invoke(MomentArmContainer, isVisible);
            }).AddTo(_subscriptions);
    }

    public ModelVisual3D MomentArmContainer => _momentArmVisuals.Container;

    // Public API - Return the entire visual group
    public object MomentArmVisuals => _momentArmVisuals;

    /// <summary>
    /// True only while the moment arm is allowed in the settings and calibration is complete.
    /// </summary>
    public bool IsVisible => _isVisibleProp.Value;

    public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;

    /// <summary>
    /// Builds the per-frame pipeline. Force samples are throttled to one per 16 ms, about 60 per
    /// second, then paired with the latest calibration and visibility settings before drawing on
    /// the UI thread.
    /// </summary>
    private void SetupDataPipeline()
    {
        // PERFORMANCE OPTIMIZATION: Separate calculation from visibility
        // Create visibility settings observable with distinct values
        var visibilitySettings = _settingsModel.ShowMomentArm
            .StartWith(_settingsModel.ShowMomentArm.Value)
            .CombineLatest(
                _settingsModel.CanShowMomentArm.StartWith(_settingsModel.CanShowMomentArm.Value),
                _settingsModel.ShowLineOfAction.StartWith(_settingsModel.ShowLineOfAction.Value),
                _settingsModel.ShowDistanceLabel.StartWith(_settingsModel.ShowDistanceLabel.Value),
                (showMomentArm, canShow, showLoa, showLabel) => new VisibilitySettings(
                    showMomentArm && canShow,
                    showLoa && canShow,
                    showLabel && canShow))
            .DistinctUntilChanged();

        // Single pipeline: calibration → force data → combine with visibility
        _calibrationViewPortVM.CalibrationResults
            .Where(res => res != null) // Only proceed with valid calibration
            .CombineLatest(
                _forceDataStream
                    .Where(d => d != null)
                    .Sample(TimeSpan.FromMilliseconds(16), _schedulers.UiDispatcher), // ~60 FPS
                (calibration, data) => (calibration, data))
            .DistinctUntilChanged()
            .CombineLatest(visibilitySettings,
                (dataInfo, settings) => (dataInfo, settings))
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(combined =>
            {
                // Every early return below hides all visuals, so stale lines never stay on screen
                // after data, settings or centre of mass become unusable.
                var (dataInfo, settings) = combined;
                var (calibration, data) = dataInfo;

                // PERFORMANCE OPTIMIZATION: Only calculate if any visuals need to be shown
                if (!settings.HasAnyVisible)
                {
                    _momentArmVisuals.HideAll();
                    return;
                }

                // Invalid force data hides the visuals rather than keeping the last good frame.
                if (!data.IsValid)
                {
                    _momentArmVisuals.HideAll();
                    return;
                }

                // Null means no usable centre of mass or a force line too short to give a
                // direction.
                var momentArmResult = CalculateMomentArm3D(data, calibration);
                if (momentArmResult == null)
                {
                    _momentArmVisuals.HideAll();
                    return;
                }

                // Update only the enabled visuals
                UpdateVisualsSelectively(momentArmResult, settings);
            })
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Updates only the enabled visuals to avoid unnecessary updates.
    /// </summary>
    /// <param name="result">The moment arm calculation result.</param>
    /// <param name="settings">Visibility settings indicating which visuals to update.</param>
    private void UpdateVisualsSelectively(MomentArm3DCalculationResult result, VisibilitySettings settings)
    {
        // Hide all visuals first to ensure clean state
        _momentArmVisuals.HideAll();

        // HideAll ran first, so each visual is drawn only when its own setting is on; disabled
        // parts stay hidden without extra checks.
        if (settings.ShowMomentArm)
        {
            var momentArmVisual = MomentArmVisualizationHelper.CalculateMomentArmLineVisual(result);
            _momentArmVisuals.MomentArmLine.UpdatePath(momentArmVisual.ComPoint, momentArmVisual.ProjectionPoint);
        }

        if (settings.ShowLineOfAction)
        {
            var loaVisual = MomentArmVisualizationHelper.CalculateLineOfActionVisual(result);
            _momentArmVisuals.LineOfAction.UpdatePath(loaVisual.StartPoint, loaVisual.EndPoint);
        }

        if (settings.ShowDistanceLabel)
        {
            // The label position is computed in domain coordinates and must be converted to a WPF
            // point before use.
            var labelPosition = MomentArmVisualizationHelper.CalculateLabelPosition(result);
            var labelWorldPosition = MomentArmVisualizationHelper.ConvertToWpfPoint3D(labelPosition);
            _momentArmVisuals.DistanceLabel.UpdateDistance(
                result.SignedMomentArmDistance,
                labelWorldPosition,
                result.IsPositiveTorqueSide);
        }
    }

    /// <summary>
    /// Calculates 3D moment arm using existing force processors.
    /// Treats the force line as an infinite line and calculates moment arm as the perpendicular
    /// distance from the center of mass to that line.
    /// </summary>
    /// <param name="data">Current force vector data containing start and end positions.</param>
    /// <param name="calibrationResults">Current calibration rig information.</param>
    private MomentArm3DCalculationResult CalculateMomentArm3D(ForceVectorData data,
        ICalibrationResults calibrationResults)
    {
        // Extract 3D COM position from motion capture using Vector3D directly
        var engineCOM = (_motionCaptureViewPortVM as MotionCaptureViewPortBaseVM)?.GetCurrentCenterOfMass();

        // Use the extracted Vector3D directly if available
        MelraLin.MotionCatalyst.DomainModel.Types.Point3D comPosition;
        // The centre of mass is used only when present and inside the plausibility box checked by
        // IsValidCOMPosition; otherwise no result is produced.
        if (engineCOM.HasValue && IsValidCOMPosition(engineCOM.Value.Adapt()))
        {
            var com = engineCOM.Value;
            comPosition = new MelraLin.MotionCatalyst.DomainModel.Types.Point3D(com.X, com.Y, com.Z);
        }
        else
        {
            // No valid COM position available - cannot calculate moment arm
            return null;
        }

        // Force endpoints are in pixel space after TransformPosition, so the distance is scaled
        // back to metres with this factor.
        var pixelsPerMeter = calibrationResults.PixelsPerMeter;

        // Calculate combined force vector line using existing processors
        var (forceStart, forceEnd) = CalculateCombinedForceVector(data, calibrationResults);

        // Use COM position directly as calculated by the engine
        var comPosition3D =
            new MelraLin.MotionCatalyst.DomainModel.Types.Point3D(comPosition.X, comPosition.Y, comPosition.Z);

        // CLEANER APPROACH: Line of Action vs. Center of Mass
        // 1. Force Vector (A to B): defines the Line of Action
        // 2. Center of Mass (C): the point from which we measure distance
        // 3. Moment Arm: the perpendicular distance from C to the line defined by A and B

        // Step 1: Calculate the direction vector of the force line (Line of Action)
        var forceDirection = forceEnd - forceStart;
        var forceLength = forceDirection.Length;

        // Guards the division by the squared length below; a near-zero force line has no defined
        // direction.
        if (forceLength < 1e-10)
        {
            Log.Video.Warn("Force vector line is too short for moment arm calculation");
            return null;
        }

        // Step 2: Calculate the vector from forceStart to comPosition
        var startToCOM = comPosition3D - forceStart;

        // Step 3: Calculate the projection of startToCOM onto forceDirection
        // This gives us how far along the force line the perpendicular intersects
        var projectionParameter = MelraLin.MotionCatalyst.DomainModel.Types.Vector3D.DotProduct(startToCOM,
            forceDirection) / (forceLength * forceLength);

        // Step 4: Calculate the perpendicular intersection point on the force line
        var perpendicularPoint = forceStart + (forceDirection * projectionParameter);

        // Step 5: Check if this is clamped (beyond the actual force vector endpoints)
        var isClamped = projectionParameter < 0.0 || projectionParameter > 1.0;

        // Step 6: Calculate the moment arm as the distance from COM to the intersection point
        var momentArmVector = comPosition3D - perpendicularPoint;
        // Perpendicular distance to the infinite line, even when the foot of the perpendicular
        // falls outside the segment, i.e. t < 0 or t > 1. Example: start (0,0,0), end (0,2,0), COM
        // (1,3,0) gives t = 1.5, foot (0,3,0), distance 1.
        var momentArmDistance = momentArmVector.Length;

        // Convert from pixels to real-world units using existing calibration
        // Pixel distance divided by pixels per metre. Example: 200 px at 400 px/m gives 0.5 m.
        var distanceInMeters = momentArmDistance / pixelsPerMeter;

        // Calculate OBJECTIVE 3D sign-determining vector (Pure 3D math - no view-relative transformations)
        // No projection needed - stay in pure 3D space for objective sign calculation
        var signDeterminingVector = comPosition3D - forceStart;

        // Calculate the direction of the force vector (LOA direction) in pure 3D space
        var loaDirection = forceEnd - forceStart;

        // OBJECTIVE 3D SIGN DETERMINATION using cross product method for proper 3D angular direction
        // Use 3D projection approach: project the 3D vectors onto 2D planes and calculate 2D cross product
        var cameraInfo = DataVisualUtils.GetCameraAxesInfo(Identifier.CameraAngle);
        // The sign depends on the camera angle: both vectors are projected onto this view's
        // horizontal and vertical axes, so the same pose can show opposite signs in different
        // views.
        var horizontalPlane = cameraInfo.HorizontalPlane;
        var verticalPlane = cameraInfo.VerticalPlane;

        // Project both vectors onto the horizontal and vertical plane directions
        var signDeterminingVectorHorizontal =
            signDeterminingVector.X * horizontalPlane.X +
            signDeterminingVector.Y * horizontalPlane.Y +
            signDeterminingVector.Z * horizontalPlane.Z;

        // Dot products with the view axes; these are 2D coordinates in the view plane, not a
        // change of length.
        var signDeterminingVectorVertical =
            signDeterminingVector.X * verticalPlane.X +
            signDeterminingVector.Y * verticalPlane.Y +
            signDeterminingVector.Z * verticalPlane.Z;

        var loaDirectionHorizontal =
            loaDirection.X * horizontalPlane.X +
            loaDirection.Y * horizontalPlane.Y +
            loaDirection.Z * horizontalPlane.Z;

        var loaDirectionVertical =
            loaDirection.X * verticalPlane.X +
            loaDirection.Y * verticalPlane.Y +
            loaDirection.Z * verticalPlane.Z;

        // Calculate 2D cross product: horizontal × vertical - vertical × horizontal
        var crossProduct2DZ = signDeterminingVectorHorizontal * loaDirectionVertical -
                              signDeterminingVectorVertical * loaDirectionHorizontal;

        // Positive cross product means clockwise rotation, negative means counterclockwise
        var isPositiveTorqueSide = crossProduct2DZ < 0;

        // Direction of the force vector for visualization
        var momentArmVisualizationVector = new MelraLin.MotionCatalyst.DomainModel.Types.Vector3D(
            forceEnd.X - forceStart.X,
            forceEnd.Y - forceStart.Y,
            forceEnd.Z - forceStart.Z
        );

        // Extend the line of action to the perpendicular point when it lies beyond the force vector
        var lineOfActionEnd = isClamped ? perpendicularPoint : forceEnd;

        // Create calculation result
        var result = new MomentArm3DCalculationResult(
            comPosition, // COM position in 3D space
            forceStart, // Start point
            forceStart, // Line of Action start
            lineOfActionEnd, // Line of Action end
            perpendicularPoint, // Perpendicular intersection point
            Length.FromMeters(distanceInMeters), // Distance in real-world units
            momentArmVisualizationVector, // Force vector direction
            isPositiveTorqueSide, // 3D vector-based torque direction
            isClamped, // Whether moment arm was clamped to line segment
            forceEnd // Force vector end point
        );

        // When the foot lies past either end of the force segment, the line of action is drawn
        // from the start out to that foot so the perpendicular meets a visible line.
        return result;
    }


    /// <summary>
    /// Calculates force vector line from processor using existing methodology.
    /// </summary>
    private (MelraLin.MotionCatalyst.DomainModel.Types.Point3D start,
        MelraLin.MotionCatalyst.DomainModel.Types.Point3D end) CalculateCombinedForceVector(ForceVectorData data,
        ICalibrationResults calibrationResults)
    {
        // Use the existing TransformPosition method from DataVisualsBaseVM
        var start = TransformPosition(data.MainStartPos, calibrationResults, Identifier.CameraAngle, default);
        // Both endpoints go through the same transform so the line shares the centre of mass's
        // coordinate frame.
        var end = TransformPosition(data.MainEndPos, calibrationResults, Identifier.CameraAngle, default);

        return (start, end);
    }

    /// <summary>
    /// Validates COM position in 3D space with pure 3D validation.
    /// </summary>
    /// <param name="com">Center of mass position to validate in 3D rig space</param>
    /// <returns>True if position is valid for 3D balance analysis</returns>
    private static bool IsValidCOMPosition(MelraLin.MotionCatalyst.DomainModel.Types.Vector3D com)
    {
        // Check for origin position (likely default/invalid)
        if (Math.Abs(com.X) < 1e-6 && Math.Abs(com.Y) < 1e-6 && Math.Abs(com.Z) < 1e-6)
            return false;

        // Check for unreasonable Y coordinates (athlete height) - beyond any body limits
        if (Math.Abs(com.Y) > 2.5)
            return false;

        // Check for unreasonable X/Z (large 3D drift)
        if (Math.Abs(com.X) > 2.0 || Math.Abs(com.Z) > 2.0)
            return false;

        // Zero vector is treated as no data; |Y| above 2.5 or |X|,|Z| above 2.0 are rejected as
        // implausible for one athlete.
        return true;
    }


    /// <summary>
    /// Disposes the view model and releases all associated resources.
    /// </summary>
    public void Dispose()
    {
        // Dispose may be called more than once; only the first call releases subscriptions.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        try
        {
            _subscriptions.Dispose();
            // Disposal errors are logged, not thrown, so teardown of the surrounding view
            // continues.
            _isVisibleProp.Dispose();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Error during FrontalPlaneMomentArmVM disposal");
        }
    }
}
