/*
 * Before a capture, checks that a buffered video sink pool holds frames covering a requested time
 * interval, and otherwise throws VideoException carrying context values. The checks run in order:
 * empty buffer, request longer than the configured buffer length, then whether the ring buffer's
 * current interval spans the request. GetAvailableBufferTime returns that same ring-buffer
 * interval.
 */
using System;
using System.Linq.Expressions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;

namespace TelnoRen.Video.Capture
{
  public sealed class ReadyToCaptureHelper
  {
    private readonly IVideoSinkPool _videoSinkBuffering;
    private readonly VideoSource _videoSource;
    
    public TimeSpan VideoBufferLength { get; }

    public ReadyToCaptureHelper(VideoSource videoSource, IVideoSinkPool videoSinkBuffering, TimeSpan videoBufferLength)
    {
      _videoSinkBuffering = videoSinkBuffering;
      VideoBufferLength = videoBufferLength;
      _videoSource = videoSource;
    }

    /// <summary>
    /// Returns normally only if every check passes, and the first failing check decides which
    /// exception is thrown.
    /// </summary>
    public void AssertHasDataForInterval(TimeInterval triggerInterval)
    {
      if (IsEmptyBuffer())
        throw new VideoException("QueueSize was zero.")
          .AddVar(() => _videoSource);

      // For example, a 12 s trigger against a 10 s VideoBufferLength throws here, before the ring
      // buffer interval is read.
      if (CheckIntervalDuration(triggerInterval))
      {
        throw new VideoException("Too long capture duration")
          .AddVar(() => _videoSource)
          .AddVar(() => triggerInterval);
      }

      var bufferInterval = _videoSinkBuffering.GetRingBufferTimeInterval();
      if (!bufferInterval.Spans(triggerInterval))
      {
        throw new VideoException("Buffer interval does not span trigger interval")
          .AddVar(() => _videoSource)
          .AddVar(() => bufferInterval)
          .AddVar(() => triggerInterval);
      }
    }

    public TimeInterval GetAvailableBufferTime()
    {
      return _videoSinkBuffering.GetRingBufferTimeInterval();
    }

    /// <summary>
    /// The comparison is strictly greater, so a duration exactly equal to VideoBufferLength passes.
    /// </summary>
    private bool CheckIntervalDuration(TimeInterval triggerInterval)
    {
      return triggerInterval.Duration > VideoBufferLength;
    }

    private bool IsEmptyBuffer()
    {
      return _videoSinkBuffering.SizeStrategy.IsEmpty();
    }
  }
}
