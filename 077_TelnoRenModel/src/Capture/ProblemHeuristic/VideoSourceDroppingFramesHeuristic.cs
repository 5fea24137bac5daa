/*
 * Watches a video device's received and dropped frame counters and warns when too many frames drop
 * within a sliding time window. Consecutive counter samples are differenced into per-step deltas,
 * then windowed by _dropFramesCheckInterval and summed, while the raw totals give an overall
 * ratio. Both sets of figures meet in UpdateDroppedFramesWarning, whose result fills Description,
 * TechnicalDetails and IsProblemDetected. Subscriptions live in _cd until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types.Extensions;
using IVideoDeviceModelDevice = TelnoRen.Model.Interfaces.IVideoDeviceModelDevice;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

public sealed class VideoSourceDroppingFramesHeuristic : CaptureSourceProblemHeuristicBase
{
    private readonly TimeSpan _dropFramesCheckInterval = 10.s();
    private readonly DisposableGroup _cd = new();
    private bool _isDisposed;

    public VideoSourceDroppingFramesHeuristic(CaptureModelSourceVideo withConnection, IVideoDeviceModelDevice videoDevice) : base(withConnection)
    {
        Severity = SeverityEnum.Warning;
        ShortDescription = "Frames dropping";

        // Monitor dropped frames and trigger warning if too many are being dropped
        var video = videoDevice.FrameRate.FramesDropped;

        // CombineLatest emits nothing until both counters have produced a value, then re-emits the
        // latest pair whenever either one changes.
        var frames = videoDevice.FrameRate.FramesReceived.CombineLatest(video, (received, dropped) => (received, dropped));

        // Subtracting the previous pair from the current one gives the frames received and dropped
        // since the last emission.
        var intervalFrames = frames.PairWithPrevious().Select(v => (intervalFrames: v.current.received - v.previous.received, intervalDropped: v.current.dropped - v.previous.dropped));
        var totalDroppedFrames = videoDevice.FrameRate.FramesDropped;

        // With zero frames received the ratio is set to 1, so it shows as 100% instead of dividing
        // by zero.
        var totalDroppedFramesDouble = frames.Select(v => (v.received != 0) ? (double)v.dropped / (double)v.received : 1);

        // Shared so that the two sums below use one window subscription rather than building two.
        var intervals = intervalFrames.SlidingTimeWindow2(_dropFramesCheckInterval).Publish().RefCount();

        var actualInterval = intervals.Select(v => v.Sum(x => x.Value.intervalDropped));
        var intervalTotals = intervals.Select(v => (v.Sum(x => x.Value.intervalFrames), v.Sum(x => x.Value.intervalDropped)) ).Select(v =>
        {
            if (v.Item1 != 0)
            {
                // For example, 20 dropped out of 200 received in the window gives 0.1, which P0
                // formatting shows as a whole percentage of about 10%.
                return (double)v.Item2 / (double)v.Item1;
            }
            else
            {
                return 1;
            }
        });
        var drop = actualInterval.CombineLatest(intervalTotals, (v, p) => (v, p));
        var total = totalDroppedFrames.CombineLatest(totalDroppedFramesDouble, (v, p) => (v, p));
        // Recomputes the warning whenever any of the four inputs changes, and is shared so both
        // subscribers below see the same evaluation.
        var t = drop.CombineLatest(total, (interval, total) => UpdateDroppedFramesWarning(interval.v, interval.p, total.v, total.p))
            .Publish().RefCount();
        _cd.Add(t.Subscribe(v =>
        {
            Description = v.DetailedDescription;
            TechnicalDetails = v.TechnicalDetails;
        }));
        // A problem counts as detected exactly when the description is non-empty, which only
        // happens past the drop threshold.
        _cd.Add(t.Subscribe(v => IsProblemDetected = !string.IsNullOrEmpty(v.DetailedDescription)));
    }

    public override string HeuristicId => "video-frame-drops";
    public override string IconName => "Video";

    public override string TooltipText => "Camera is dropping frames - video may have gaps";

    public override string RepairGuidance =>
        "1. Use a direct USB 3.0 connection (avoid hubs)\n" +
        "2. Close other applications using the camera\n" +
        "3. Update camera drivers";

    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
    }

    private (string DetailedDescription, string TechnicalDetails) UpdateDroppedFramesWarning(int droppedFramesLastInterval, double intervalDroppedPercent, int totalDroppedFrames,
        double totalDroppedPercent)
    {
        // The threshold applies to the summed dropped count in the window, not to the ratio, so 11
        // drops raise the warning however many frames arrived.
        if (droppedFramesLastInterval > 10)
        {
            string technicalDetails = $"Dropped frames: {droppedFramesLastInterval} ({intervalDroppedPercent.ToString("P0")}) last 10 seconds, Total: {totalDroppedFrames} ({totalDroppedPercent.ToString("P0")})";
            return ("Frames dropping", technicalDetails);
        }else
        {
            return (string.Empty, string.Empty);
        }
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block makes sure the base is disposed and the flag is set even if releasing
        // the subscriptions throws. The early return makes repeated calls harmless.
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
