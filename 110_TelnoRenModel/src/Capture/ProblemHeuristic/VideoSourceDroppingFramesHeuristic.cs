/*
 * Builds a dropped-frames warning for a video source from the device's running counts of received
 * and dropped frames. The latest counts are paired and turned into per-update deltas, which are
 * summed over a 10-second sliding window. The raw counts also give a running total and ratio. The
 * window and total figures feed one shared stream whose text becomes Description and whose
 * non-emptiness sets IsProblemDetected.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Capture.ProblemHeuristic
{
	public sealed class VideoSourceDroppingFramesHeuristic : CaptureSourceProblemHeuristicBase
	{
		private bool _isDisposed;
		/// <summary>
		/// The message built in UpdateDroppedFramesWarning says "last 10 seconds", so that text
		/// must change together with this window.
		/// </summary>
		private readonly TimeSpan _dropFramesCheckInterval = TimeSpanExtensions.s(10);
		private readonly DisposableGroup _cd = new DisposableGroup();
		public VideoSourceDroppingFramesHeuristic(CaptureModelSourceVideo withConnection, IVideoDeviceModelDevice videoDevice)
			: base(withConnection)
		{
			var framesDropped = videoDevice.FrameRate.FramesDropped;
			var framesReceived = videoDevice.FrameRate.FramesReceived;

			var frames = framesReceived.CombineLatest(framesDropped, (received, dropped) => (received, dropped));

			// Subtracting each pair from the one before gives frames received and dropped since
			// the last update, e.g. (1200, 30) after (1170, 28) yields (30, 2).
			var scanValues = frames.PairWithPrevious().Select(v => (v.Item2.Item1 - v.Item1.Item1, v.Item2.Item2 - v.Item1.Item2));

			var totalDropped = videoDevice.FrameRate.FramesDropped;
			// Zero frames received reads as 100% dropped rather than dividing by zero.
			var totalDroppedPercent = frames.Select(v => v.Item1 == 0? 1.0 : v.Item2/(double)v.Item1);

			var frameInfo = scanValues.SlidingTimeWindow2(_dropFramesCheckInterval)
				.Publish()
				.RefCount();

			var droppedFramesInInterval = frameInfo.Select(v => v.Sum(x => x.Value.Item2));
			var intervalDroppedPercent = frameInfo.Select(v => (v.Sum(x => x.Value.Item1), v.Sum(x => x.Value.Item2))).Select(v => v.Item1 == 0? 1.0: v.Item2 / (double)v.Item1);

			var droppingFramesWarning = droppedFramesInInterval
				.CombineLatest(intervalDroppedPercent, 
				(v, p) => (v, p))
				.CombineLatest(totalDropped.CombineLatest(totalDroppedPercent, 
					(v, p) => (v, p)), 
				(interval, total) => UpdateDroppedFramesWarning(interval.Item1, interval.Item2, total.Item1, total.Item2))
				.Publish()
				.RefCount();

			_cd.Add(droppingFramesWarning.Subscribe(v=>
			{
				Description = v;
			}));

			_cd.Add(droppingFramesWarning.Subscribe(v=>
			{
				IsProblemDetected = !string.IsNullOrEmpty(v);
			}));
		}

		public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
		{

		}

		/// <summary>
		/// Returns empty, which clears IsProblemDetected, unless more than 10 frames dropped in the
		/// window; e.g. 12 dropped of 300 received shows 12 (4%).
		/// </summary>
		private string UpdateDroppedFramesWarning(int droppedFramesLastInterval, double intervalDroppedPercent, int totalDroppedFrames, double totalDroppedPercent)
		{
			if (droppedFramesLastInterval > 10)
			{
				return
					$"Dropped frames: {droppedFramesLastInterval} ({intervalDroppedPercent:P0}) last 10 seconds, Total: {totalDroppedFrames} ({totalDroppedPercent:P0})";
			}

			return string.Empty;
		}

		public override void Dispose()
		{
			if(_isDisposed)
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
}
