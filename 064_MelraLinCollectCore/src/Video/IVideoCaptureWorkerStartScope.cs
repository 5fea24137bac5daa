/*
 * Declares a disposable capture scope that is also a buffering interval device, exposing a buffer
 * pool and an asynchronous request for the video frames that cover a time interval.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;


namespace MelraLin.Collect.Core.Video;

public interface IVideoCaptureWorkerStartScope : IBufferingDataIntervalDevice, IDisposable
{
  IVideoBufferPool BufferPool { get; }

  
  /// <summary>
  /// Both progress reporters default to null, so callers may pass neither.
  /// </summary>
  Task<Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(TimeInterval captureInterval, TimeSpan timeout,
                                                              CancellationTokenSource cts,
                                                              IProgress<TimeSpan>? gatherProgressDuration = null,
                                                              IProgress<double>? gatherProgress = null);
}
