/*
 * Raises a warning when motion capture is enabled both globally and for the current video source,
 * yet none of the last ten detection values found a person. The state is event-driven: a combined
 * subscription on the live model and the settings model calls UpdateHeuristic, so Update does
 * nothing. That subscription belongs to _cd until Dispose.
 */
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using static System.Reactive.Linq.Observable;
using static ReactiveUI.WhenAnyMixin;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

public sealed class MoCapNoPersonDetectedHeuristic : CaptureSourceProblemHeuristicBase
{
    /// <summary>
    /// Size of the window: the problem needs this many tracked values, all of them false.
    /// </summary>
    private const int MaxTrackedValues = 10;
    private bool _isDisposed;

    private readonly DisposableGroup _cd = [];
    /// <summary>
    /// Created with capacity MaxTrackedValues; it holds the recent detection results that
    /// UpdateHeuristic inspects.
    /// </summary>
    private readonly ThreadSafeRingQueue<bool> _recentDetectionValues = new(MaxTrackedValues);

    /// <inheritdoc />
    public MoCapNoPersonDetectedHeuristic(ICaptureModelSource captureModelSource,
        IMotionCaptureLiveModel motionCaptureLiveModel, IMotionCaptureSettingsModel motionCaptureSettingsModel)
        : base(captureModelSource)
    {
        Severity = SeverityEnum.Warning;
        Description = "No person detected in image";
        ShortDescription = "No person";

        // we have two sources to decide if we are enabled:
        // 1. the live model's current video source (whether motion capture is enabled for this specific video source),
        // 2. the overall mocap settings model.
        var isEnabledForCurrentVideoSource = motionCaptureLiveModel.VideoSource
            .WhenAnyValue(v => v.IsMotionCaptureEnabled)
            .DistinctUntilChanged();

        // CombineLatest emits only after all three sources have produced a value, then again on
        // every change of any of them; mocap availability and per-source enablement are merged
        // into one flag.
        motionCaptureLiveModel.IsPersonDetected.CombineLatest(
            motionCaptureSettingsModel.IsMocapAvailableAndChecked,
                isEnabledForCurrentVideoSource,
                (isPersonDetected, isMocapAvailable, isEnabledForVideoSource) =>
                    (isPersonDetected, isMocapAvailable, isEnabledForVideoSource))
            .SubCatchLog(res => UpdateHeuristic(res.isPersonDetected, res.isMocapAvailable && res.isEnabledForVideoSource))
            .AddTo(_cd);
    }

    private void UpdateHeuristic(bool isPersonDetected, bool isMocapAvailableForSource)
    {
        // Disabling empties the window, so after re-enabling, ten fresh values are needed before
        // the problem can appear again.
        if (!isMocapAvailableForSource)
        {
            _recentDetectionValues.DequeueAll();
            IsProblemDetected = false;
            return;
        }

        // track if we have properly detected the person for the last n values
        _recentDetectionValues.Enqueue(isPersonDetected);
        // A single true value in the window keeps the problem cleared, and so does having fewer
        // than ten values.
        IsProblemDetected = _recentDetectionValues.Count == MaxTrackedValues &&
                            !_recentDetectionValues.PeekAll().Any(detected => detected);
    }

    /// <inheritdoc />
    public override string HeuristicId => "mocap-no-person";

    /// <inheritdoc />
    public override string IconName => "AccountOff";

    /// <inheritdoc />
    public override string TooltipText => "Motion capture cannot detect a person in the frame";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Ensure the person is fully visible in camera view
        2. Check lighting conditions (avoid backlighting)
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // subscribed to observable, event-driven
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The subscriptions are disposed before the base, and finally makes sure base disposal and
        // the flag still run if that throws.
        try
        {
            _cd.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
