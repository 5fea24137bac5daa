/*
 * Wraps a take's captured data for each source type behind ITakeCaptureData, and defines the
 * exception raised when taking a capture fails. The pressure pad, launch monitor and force plate
 * wrappers only hold their data and ignore playback changes. Their Resolution and Duration stay at
 * TimeSpan.Zero, because these classes never assign them. The video wrapper holds a reference to
 * the frames for its interval and reads its resolution and duration from the frame statistics. It
 * also pushes the first frame to any sinks when playback state changes, and releases the reference
 * on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Capture
{
	internal sealed class TakeCaptureDataPressurePad : ITakeCaptureData
	{
		private bool _isDisposed;

		public TakeCaptureDataPressurePad(PressureData data)
		{
			// Null data is rejected here, unlike the launch monitor wrapper, which exposes its
			// data as nullable.
			Data = data ?? throw new ArgumentNullException(nameof(data));
		}

		public TimeSpan Resolution { get; private set; }
		public TimeSpan Duration { get; private set; }

		public PressureData Data { get; }

		public void OnPlaybackStateChange(TimeLineState state)
		{
			// Data-only, no media element here
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			// There is nothing to release; the flag only makes repeated calls return early.
			try
			{
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}

	internal sealed class TakeCaptureDataLaunchMonitor : ITakeCaptureData
	{
		private bool _isDisposed;

		public TakeCaptureDataLaunchMonitor(LaunchMonitorCapturedData data)
		{
			Data = data;
		}

		public LaunchMonitorCapturedData? Data { get; }
		public TimeSpan Resolution { get; private set; }
		public TimeSpan Duration { get; private set; }

		public void OnPlaybackStateChange(TimeLineState state)
		{
			// Ignore
		}

		public void Dispose()
		{
			try
			{
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}

	internal sealed class TakeCaptureDataForcePlate : ITakeCaptureData
	{
		private bool _isDisposed;

		public TakeCaptureDataForcePlate(ForceData data)
		{
			Data = data ?? throw new ArgumentNullException(nameof(data));
		}

		public ForceData Data { get; }
		public TimeSpan Resolution { get; private set; }
		public TimeSpan Duration { get; private set; }

		public void OnPlaybackStateChange(TimeLineState state)
		{
			// Data-only, no media element here
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}

	internal sealed class TakeCaptureDataVideo : ITakeCaptureData
	{
		/// <summary>
		/// Null when constructed without sinks, in which case playback changes do nothing.
		/// </summary>
		private readonly IReadOnlyList<IVideoSink>? _sinks;
		private readonly TimeInterval _captureTimeInterval;
		private bool _isDisposed;

		/// <summary>
		/// Takes the frames reference, which Dispose releases; its Value must be readable now
		/// because resolution and duration are read from it here.
		/// </summary>
		public TakeCaptureDataVideo(TimeInterval captureTimeInterval, Ref<MelraLin.Collect.Core.Video.IVideoFramesForInterval> videoCaptureData, IReadOnlyList<IVideoSink>? sinks)
		{
			_captureTimeInterval = captureTimeInterval;
			_sinks = sinks;
			VideoCaptureData = videoCaptureData;
			// Average gap between frames, e.g. about 33.3 ms for 30 frames per second.
			Resolution = videoCaptureData.Value.VideoFramesHelper.VideoFramesStats.AverageTimeBetweenFrames;
			Duration = videoCaptureData.Value.VideoFramesHelper.VideoFramesStats.Duration;
		}

		public TakeCaptureDataVideo(TimeInterval captureTimeInterval, Ref<MelraLin.Collect.Core.Video.IVideoFramesForInterval> videoCaptureData)
			: this(captureTimeInterval, videoCaptureData, null)
		{
		}

		public Ref<MelraLin.Collect.Core.Video.IVideoFramesForInterval> VideoCaptureData { get; }
		/// <summary>
		/// The same reference as VideoCaptureData, not a new share.
		/// </summary>
		public Ref<MelraLin.Collect.Core.Video.IVideoFramesForInterval> DataVideo => VideoCaptureData;
		public TimeSpan Resolution { get; }
		public TimeSpan Duration { get; }

		public Student? Student { get; set; }

		public void OnPlaybackStateChange(TimeLineState state)
		{
			if (_sinks == null)
			{
				return;
			}

			try
			{
				// Share the frame before handing it to the UI. notify: true is required
				// because these frames have no producer left to poke the UI.
				var frame = VideoCaptureData.Value.VideoFrames.FirstOrDefault();
				if (frame != default)
				{
					foreach (var sink in _sinks)
					{
						// Each sink gets its own Share of the frame, and sinks without a presenter
						// are skipped.
						sink.VideoPresenter?.NotifyNewFrame(frame.Share(), true);
					}
				}
			}
			catch (ReferenceCounterDisposedException)
			{
				// The video frames were disposed underneath us, nothing to show
			}
			catch (ObjectDisposedException)
			{
				// Same, the video frames are already gone
			}
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				// Releases the reference handed to the constructor.
				VideoCaptureData.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}

	internal sealed class TakeCaptureException : Exception
	{
		/// <summary>
		/// The message is the reason's name, and the reason is also passed to AddData so it travels
		/// with the exception.
		/// </summary>
		public TakeCaptureException(TakeCaptureExceptionReasonEnum reason)
			: base(reason.ToString())
		{
			Reason = reason;
			this.AddData(reason);
		}
		public TakeCaptureException(TakeCaptureExceptionReasonEnum reason, Exception innerException)
			: base(reason.ToString(), innerException)
		{
			Reason = reason;
			this.AddData(reason);
		}

		public TakeCaptureExceptionReasonEnum Reason { get; }
	}
}
