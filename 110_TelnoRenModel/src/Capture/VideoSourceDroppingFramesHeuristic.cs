/*
 * Watches a video device's received and dropped frame counts and reports a problem when more than
 * 10 frames were dropped within the recent 10 s window. The check is driven by the count streams,
 * not by Update, which does nothing. Each combined result sets Description to a warning text or an
 * empty string, and IsProblemDetected follows from it.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

public sealed class VideoSourceDroppingFramesHeuristic : CaptureSourceProblemHeuristicBase
{
	private readonly TimeSpan _dropFramesCheckInterval = 10.s();
	private readonly DisposableGroup _cd = new();
	private bool _isDisposed;


	public VideoSourceDroppingFramesHeuristic(
		CaptureModelSourceVideo withConnection,
		IVideoDeviceModelDevice videoDevice)
		: base(withConnection)
	{
		var framesDropped = videoDevice.FrameRate.FramesDropped;

		var frames = videoDevice.FrameRate.FramesReceived
			.CombineLatest(framesDropped, (received, dropped) => (received, dropped));

		// Consecutive (received, dropped) pairs give per-update increments. For example, (1000, 5)
		// then (1030, 7) yields (30, 2).
		var deltaFrames =
			frames
				.PairWithPrevious()
				.Select(v => (receivedInterval: v.Item2.Item1 - v.Item1.Item1, droppedInterval: v.Item2.Item2 - v.Item1.Item2));

		var totalDroppedFramesPercent = frames.Select(v => v.received != 0 ? v.dropped / ((double)v.received) : 1.0);


		// Publish().RefCount() lets the count and percentage projections share one window
		// subscription. With no frames received, the percentage falls back to 1.0, shown as 100%.
		var slidingWindow = deltaFrames.SlidingTimeWindow2(_dropFramesCheckInterval, scheduler: null, queueSize: 8).Publish().RefCount();

		var droppedFramesLast10Seconds = slidingWindow.Select(v => v.Sum(x=>x.Value.Item2));
		var droppedFramesPercent = slidingWindow.Select(v =>
		{
			var t = v.Sum(x => x.Value.Item1);
			var d = v.Sum(x => x.Value.Item2);

			return t != 0 ? d / ((double)t) : 1.0;
		});

		var intervalFramesInfo = droppedFramesLast10Seconds.CombineLatest(droppedFramesPercent, (v, p) => (v, p));
		var totalFramesInfo = framesDropped.CombineLatest(totalDroppedFramesPercent, (v, p) => (v, p));

		var combined = intervalFramesInfo
			.CombineLatest(totalFramesInfo, (interval, total) => UpdateDroppedFramesWarning(interval.v, interval.p, total.v, total.p)).Publish().RefCount();

		// Description is subscribed first, so it changes before IsProblemDetected and the base
		// class's warning log shows the new text.
		_cd.Add(combined.Subscribe(v => Description = v));
		_cd.Add(combined.Subscribe(v => IsProblemDetected = !string.IsNullOrEmpty(v)));
	}

	public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
	{
	}

	private string UpdateDroppedFramesWarning(
		int droppedFramesLastInterval,
		double intervalDroppedPercent,
		int totalDroppedFrames,
		double totalDroppedPercent)
	{
		// Example: 12 dropped of 300 received in the window exceeds 10 and produces "Dropped
		// frames: 12 (4%) last 10 seconds…". Ten or fewer yields an empty string, which clears the
		// problem.
		const int dropTolerance = 10;
		if (droppedFramesLastInterval > dropTolerance)
		{
			return $"Dropped frames: {droppedFramesLastInterval} ({intervalDroppedPercent:P0}) last 10 seconds, Total: {totalDroppedFrames} ({totalDroppedPercent:P0})";
		}

		return string.Empty;
	}

	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}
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
