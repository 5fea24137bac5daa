using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;
using Vector3 = MelraLin.Utils.Types.Vector3;

namespace TelnoRen.Model.Analysis.DataViews;

/// <summary>
/// Calculates frontal-plane torque (sway torque) for balance analysis.
/// Torque measures the tendency to rotate about the anterior-posterior (X) axis,
/// indicating medial-lateral instability in standing balance.
/// </summary>
public sealed class FrontalPlaneTorqueView : IFrontalPlaneTorqueView
{
    /// <summary>
    /// An empty frontal plane torque view with unavailable reason.
    /// Use <see cref="Empty"/> for the default unavailable state.
    /// </summary>
    /// <param name="reason">The reason the torque is unavailable.</param>
    public static IFrontalPlaneTorqueView CreateEmpty(FptUnavailableReason reason) => new FrontalPlaneTorqueView(reason);

    #region Constants and Static Fields

    /// <summary>
    /// An empty frontal plane torque view with the default unavailable reason.
    /// </summary>
    public static readonly IFrontalPlaneTorqueView Empty = new FrontalPlaneTorqueView();

    /// <summary>
    /// Unavailable reason None is used here, so Empty differs from a live view only by its layout
    /// name and its Samples sequence, which emits a single None.
    /// </summary>
    private FrontalPlaneTorqueView() : this(FptUnavailableReason.None)
    {
    }

    private FrontalPlaneTorqueView(FptUnavailableReason reason)
    {
        LayoutName = "Empty";
        // Observable.Return emits its single value to every subscriber without any shared state,
        // so no Replay is needed for the empty case.
        Samples = Observable.Return(Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.None);
        UnavailableReason = reason;
    }

    /// <summary>
    /// Minimum valid COM height in meters. Below this value indicates detection/calibration failure.
    /// A COM at floor level is physically impossible for a standing person, so this catches bad calibration.
    /// </summary>
    private const double MinComHeightMeters = 0.05; // 50mm

    /// <summary>
    /// Minimum force magnitude to calculate the effective lever arm.
    /// Below this threshold, the lever arm is undefined and set to zero.
    /// </summary>
    private const double MinForceMagnitudeNewtons = 1e-6;

    /// <summary>
    /// Flag to log MCCOM info once if keypoints are missing.
    /// </summary>
    private static bool _loggedMissingKeypoints = false;

    /// <summary>
    /// Flag to log once if COM height is suspiciously low.
    /// </summary>
    private static bool _loggedLowComZ = false;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates a new frontal plane torque view using force plate data and motion capture skeleton data.
    /// </summary>
    public FrontalPlaneTorqueView(
        IForcePlateViewBase forcePlateView,
        MotionCaptureData mocapData,
        IMotionCaptureCenterOfMassModel centerOfMassModel,
        double bodyMass,
        GenderEnum gender,
        double pixelsPerMeter,
        double plateCenterPixelX,
        double plateBottomPixelY,
        CameraAngleEnum cameraAngle)
    {
        ArgumentNullException.ThrowIfNull(forcePlateView);
        ArgumentNullException.ThrowIfNull(mocapData);
        ArgumentNullException.ThrowIfNull(centerOfMassModel);

        // Checked before any work because every pixel-to-metre conversion divides by this value;
        // zero, a negative value or NaN would yield infinite or sign-flipped positions.
        if (!double.IsFinite(pixelsPerMeter) || pixelsPerMeter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pixelsPerMeter), "pixelsPerMeter must be positive and finite");
        }

        LayoutName = forcePlateView.LayoutName;
        UnavailableReason = FptUnavailableReason.None;

        // All samples are computed eagerly in the constructor, so a long recording costs its full
        // processing time before the view exists, even if nobody ever subscribes.
        var samples = CalculateFrontalPlaneTorqueSamples(
            forcePlateView.Data.ToList(),
            mocapData,
            centerOfMassModel,
            bodyMass,
            gender,
            pixelsPerMeter,
            plateCenterPixelX,
            plateBottomPixelY,
            cameraAngle);

        // Replay(1) with RefCount hands late subscribers the same computed list while anyone is
        // subscribed; once the count drops to zero and later rises again, Return simply emits the
        // same captured list again.
        Samples = Observable.Return(samples)
            .Replay(1)
            .RefCount();

        UnavailableReason = FptUnavailableReason.None;
    }

    #endregion

    #region Properties

    public string LayoutName { get; }

    public FptUnavailableReason UnavailableReason { get; }

    public IObservable<Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>> Samples { get; }

    #endregion

    #region Static Methods

    /// <summary>
    /// Calculates frontal plane torque for all samples.
    /// </summary>
    /// <remarks>
    /// <para><strong>Time Synchronization:</strong>
    /// Force samples are processed in order, and the nearest mocap frame by timestamp is found
    /// with a forward-only sweep that resumes from the previously matched frame.
    /// No interpolation between mocap frames is performed.</para>
    /// </remarks>
    private static Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>> CalculateFrontalPlaneTorqueSamples(
        List<ForceSample> forceData,
        MotionCaptureData mocapData,
        IMotionCaptureCenterOfMassModel centerOfMassModel,
        double bodyMass,
        GenderEnum gender,
        double pixelsPerMeter,
        double plateCenterPixelX,
        double plateBottomPixelY,
        CameraAngleEnum cameraAngle)
    {
        // Zero or negative body mass would make the mass-weighted COM meaningless, so it yields no
        // result instead of a sample list.
        if (forceData.Count == 0 || bodyMass <= 0 || mocapData.Keypoints.Count == 0)
        {
            return Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.None;
        }

        // Pre-process mocap data into sorted list by timestamp for efficient lookup
        var keypointsByTime = BuildKeypointTimeLookup(mocapData);

        // Can still be empty after the earlier check when every keypoint id falls outside
        // Halpe26Keypoint or no keypoint has detections.
        if (keypointsByTime.Count == 0)
        {
            return Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.None;
        }

        var torqueSamples = new List<TimeSample<FrontalPlaneTorqueResult>>();
        // Shared across iterations and only ever moves forward, so force samples must arrive in
        // ascending time for each to be matched to its nearest frame.
        int searchStart = 0;

        foreach (var force in forceData)
        {
            // Samples without a COP are dropped rather than defaulted; the COP's Y becomes the
            // COM's Y further down.
            var cop = force.CalculateCOP(Length.Zero);
            if (!cop.HasValue)
            {
                continue;
            }

            // Find closest mocap timestamp starting from last position
            var com = CalculateComAtTime(
                force.Time,
                keypointsByTime,
                ref searchStart,
                centerOfMassModel,
                bodyMass,
                gender,
                cop.Value.Y,
                pixelsPerMeter,
                plateCenterPixelX,
                plateBottomPixelY,
                cameraAngle);

            if (!com.HasValue)
            {
                continue;
            }

            // Validate COM height is physically reasonable
            if (!(com.Value.Z.Meters > MinComHeightMeters))
            {
                // Only the first low COM in the whole process is logged, because the flag is
                // static and shared by all views.
                LogLowComZOnce(com.Value);
                continue;
            }

            var torqueSample = CalculateFrontalPlaneTorque(force, com.Value);
            torqueSamples.Add(torqueSample);
        }

        if (torqueSamples.Count == 0)
        {
            return Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.None;
        }

        return Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.Create(torqueSamples);
    }

    /// <summary>
    /// Pre-processes mocap keypoints into a timestamp-indexed lookup structure for efficient COM calculation.
    /// </summary>
    /// <remarks>
    /// Produces a list sorted by timestamp, each entry holding the keypoints detected at that timestamp.
    /// Keypoint ids that are not defined in <see cref="Halpe26Keypoint"/> are ignored.
    /// </remarks>
    private static List<(long timestamp, Dictionary<Halpe26Keypoint, Vector3?> keypoints)> BuildKeypointTimeLookup(
        MotionCaptureData mocapData)
    {
        // First pass: build a dictionary of keypoint -> (timestamp -> position)
        var timestampToKeypoints = new Dictionary<Halpe26Keypoint, Dictionary<long, Vector3>>();
        var allTimestamps = new HashSet<long>();

        foreach (var kp in mocapData.Keypoints)
        {
            // Ids outside the enum are skipped here, so the COM model never receives them.
            if (!Enum.IsDefined(typeof(Halpe26Keypoint), kp.Id))
            {
                continue;
            }

            var keypointEnum = (Halpe26Keypoint)kp.Id;
            var detectionsByTime = new Dictionary<long, Vector3>(kp.Detections.Count);
            timestampToKeypoints[keypointEnum] = detectionsByTime;

            foreach (var detection in kp.Detections)
            {
                allTimestamps.Add(detection.TimestampTicks);
                // A repeated timestamp for one keypoint overwrites, so the last detection at that
                // tick wins.
                detectionsByTime[detection.TimestampTicks] = new Vector3(
                    (float)detection.X,
                    (float)detection.Y,
                    (float)detection.Z);
            }
        }

        if (allTimestamps.Count == 0)
        {
            return [];
        }

        // Second pass: create sorted list of unique timestamps
        var sortedTimestamps = new List<long>(allTimestamps);
        // Sorting is required by the forward sweep in CalculateComAtTime, whose early break
        // assumes ascending timestamps.
        sortedTimestamps.Sort();

        // Build result list with keypoint dictionaries per timestamp
        var result = new List<(long timestamp, Dictionary<Halpe26Keypoint, Vector3?> keypoints)>(sortedTimestamps.Count);

        foreach (var ts in sortedTimestamps)
        {
            var keypointDict = new Dictionary<Halpe26Keypoint, Vector3?>();

            foreach (var (kpEnum, detectionsByTime) in timestampToKeypoints)
            {
                if (detectionsByTime.TryGetValue(ts, out var pos))
                {
                    keypointDict[kpEnum] = pos;
                }
                // Keypoints without detection at this timestamp are simply not included
            }

            // Timestamps can only come from detections, so every entry holds at least one
            // keypoint; the check keeps that rule explicit.
            if (keypointDict.Count > 0)
            {
                result.Add((ts, keypointDict));
            }
        }

        return result;
    }

    /// <summary>
    /// Calculates the center of mass at a specific force sample time using two-pointer sweep.
    /// </summary>
    private static Length3? CalculateComAtTime(
        TimeSpan forceTime,
        List<(long timestamp, Dictionary<Halpe26Keypoint, Vector3?> keypoints)> keypointsByTime,
        ref int searchStart,
        IMotionCaptureCenterOfMassModel centerOfMassModel,
        double bodyMass,
        GenderEnum gender,
        Length copY,
        double pixelsPerMeter,
        double plateCenterPixelX,
        double plateBottomPixelY,
        CameraAngleEnum cameraAngle)
    {
        if (keypointsByTime.Count == 0)
        {
            return null;
        }

        var forceTimestamp = forceTime.Ticks;

        // Advance search pointer to find closest timestamp
        int closestIndex = searchStart;
        // A frame before searchStart is never considered again; with times 0, 10, 20 and a force
        // at 12 after a match at index 2, index 2 is chosen even though 10 is closer.
        long minDiff = Math.Abs(keypointsByTime[searchStart].timestamp - forceTimestamp);

        for (int i = searchStart + 1; i < keypointsByTime.Count; i++)
        {
            long diff = Math.Abs(keypointsByTime[i].timestamp - forceTimestamp);
            // On a tie the earlier frame is kept, since only a strictly smaller difference moves
            // the index.
            if (diff < minDiff)
            {
                minDiff = diff;
                closestIndex = i;
            }
            else if (keypointsByTime[i].timestamp > forceTimestamp)
            {
                // Timestamps are sorted, so we can stop once we've passed the target
                break;
            }
        }

        // Update search start for next call
        searchStart = closestIndex;

        // No interpolation is done: if the force time is past every frame, the last frame is used
        // however far away it is.
        var keypoints = keypointsByTime[closestIndex].keypoints;

        // Calculate COM in pixel coordinates
        // Pass empty array for normals
        var comPixel = centerOfMassModel.Calculate(
            keypoints,
            Array.Empty<float>(),
            bodyMass,
            gender);

        if (!comPixel.HasValue)
        {
            // Log diagnostic info once to help identify ID space mismatches
            LogMissingKeypointsOnce(keypoints);
            return null;
        }

        // Convert COM from pixel to meters
        // Pixel coordinate system: Y increases downward
        // Physical coordinate system: Z (height) increases upward
        // Plate origin is at bottom
        var comXPixelOffset = comPixel.Value.X - plateCenterPixelX;
        // With plate bottom at y=900 and COM at y=400, a height of 500 px at 250 px/m gives 2.0 m.
        var comHeightPixel = plateBottomPixelY - comPixel.Value.Y; // Y increases downward

        // Mirrored camera angle needs X flipped
        var xSign = cameraAngle == CameraAngleEnum.Mirror ? -1.0 : 1.0;
        var comXMeters = xSign * comXPixelOffset / pixelsPerMeter;
        var comYMeters = comHeightPixel / pixelsPerMeter;

        // The COM's Y is taken from the COP instead of the image, because a single camera view
        // gives no depth.
        return new Length3(
            Length.FromMeters(comXMeters),
            copY,
            Length.FromMeters(comYMeters));
    }

    /// <summary>
    /// Calculates frontal plane torque for a single force sample.
    /// Torque = Force x moment_arm where moment_arm is the distance from COP to COM.
    /// </summary>
    public static TimeSample<FrontalPlaneTorqueResult> CalculateFrontalPlaneTorque(ForceSample force, Length3 com)
    {
        // COP provided by canonical helper; falls back to the plate origin when unavailable.
        var cop = force.CalculateCOP(Length.Zero) ?? new Length2d(Length.Zero, Length.Zero);

        // The Z sign is kept here, matching the moment arm below.
        var comHeight = com.Z;

        var comHorizDist = com.X - cop.X; // Horizontal distance from COP to COM (X-axis)
        // Force components are mapped as written: Fx is treated as the vertical force and Fz as
        // the horizontal one.
        var forceVertical = force.Fx;
        var forceHorizontal = force.Fz;

        var forceXMagnitude = Math.Sqrt(forceVertical.Newtons * forceVertical.Newtons +
                                         forceHorizontal.Newtons * forceHorizontal.Newtons);

        // In UnitsNet terms: Length.Meters × Force.Newtons = Torque.NewtonMeters
        var torqueMagnitude = comHeight.Meters * forceVertical.Newtons - comHorizDist.Meters * forceHorizontal.Newtons;
        var torque = Torque.FromNewtonMeters(torqueMagnitude);

        // Effective lever arm is undefined when there is no meaningful force
        var leverArmMeters = !double.IsFinite(forceXMagnitude) || !double.IsFinite(torqueMagnitude) || forceXMagnitude < MinForceMagnitudeNewtons
            ? 0d
            : torqueMagnitude / forceXMagnitude;
        // A signed value: torque divided by the force-vector magnitude, so its sign follows the
        // torque.
        var effectiveLeverArm = Length.FromMeters(leverArmMeters);

        // Arm.X = horizontal distance from COP to COM, Arm.Z = COM height
        var momentArm = new MomentArm2D(com.X - cop.X, com.Z);

        var result = new FrontalPlaneTorqueResult(torque, momentArm, effectiveLeverArm, force.Time);

        return new TimeSample<FrontalPlaneTorqueResult>(force.Time, result);
    }

    /// <summary>
    /// Logs a debug message explaining why COM height is suspiciously low.
    /// </summary>
    private static void LogLowComZOnce(Length3 com)
    {
        // The static flag is not synchronised, so parallel views may each log once.
        if (_loggedLowComZ)
        {
            return;
        }

        _loggedLowComZ = true;

        Log.Analysis.Debug(
            $"FrontalPlaneTorqueView: COM vertical position too low - " +
            $"COM=({com.X.Millimeters:F1}, {com.Y.Millimeters:F1}, {com.Z.Millimeters:F1})mm. " +
            $"Height must be > {MinComHeightMeters * 1000:F0}mm for valid torque calculation. " +
            $"This may indicate calibration issues or skeleton detection failure.");
    }

    /// <summary>
    /// Logs a debug message explaining why COM calculation failed, with diagnostic info.
    /// </summary>
    private static void LogMissingKeypointsOnce(Dictionary<Halpe26Keypoint, Vector3?> keypoints)
    {
        if (_loggedMissingKeypoints)
        {
            return;
        }

        _loggedMissingKeypoints = true;

        // Derived from the COM model's link table, so it lists every keypoint any link uses, not
        // only those that failed.
        var required = MotionCaptureCenterOfMassConstants.LinksCoMInfo.Values.SelectMany(arr => arr).Distinct().ToHashSet();
        var present = keypoints.Keys.ToHashSet();
        var missing = required.Except(present).ToList();

        Log.Analysis.Debug(
            $"FrontalPlaneTorqueView: COM calculation failed due to missing keypoints. " +
            $"Present: {keypoints.Count}, Required: {required.Count}, " +
            $"Missing: [{string.Join(", ", missing)}]");
    }

    #endregion
}
