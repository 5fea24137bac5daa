/*
 * Derives frame statistics for a video device from its current start scope. Dropped count,
 * received count and receive rate follow the buffer pool of the latest scope, and the device rate
 * is polled from the device every 500 ms. Each new scope replaces the previous streams. A null
 * scope yields 0 counts and null rates. Both rates are doubled when deinterlacing outputs one
 * frame per field.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using ReactiveUI;

namespace MelraLin.Collect.Video;

public sealed class VideoFrameRateMeasurement : IVideoFrameRateMeasurement
{
  public VideoFrameRateMeasurement(VideoDevice videoDevice, ISchedulers schedulers, VideoSource videoSource,
    IObservable<IVideoDeviceStartScope?> workerStartScope)
  {
    ArgumentNullException.ThrowIfNull(videoSource);
    ArgumentNullException.ThrowIfNull(workerStartScope);

    // Emits 2 only for the DoubleFramerate (frame per field) output mode and 1 for anything else, including null
    // transforms or filter.
    var deinterlaceMultiplier = videoSource
      .WhenAnyValue(v => v.ImageSettingsTransforms)
      .Select(v => v?.DeinterlaceFilter?.OutputMode == VideoDeinterlaceOutputModeEnum.DoubleFramerate ? 2 : 1);

    FramesDropped = PoolStream(
      workerStartScope, 
      static pool => pool.NumFramesDropped, 
      0);

    FramesReceived = PoolStream(
      workerStartScope, 
      static pool => pool.NumFramesReceived, 
      0);

    var averageTimePerFrame = PoolStream(
      workerStartScope, 
      static pool => pool.AverageTimePerFrame.Select(t => (TimeSpan?)t), 
      null);

    // Average time per frame is inverted to a rate, so 40 ms gives 25 fps. A zero average gives 0
    // instead of dividing by zero, and a missing average stays null.
    var framesPerSecondReceived = averageTimePerFrame
      .Select(averageTimePerFrame => averageTimePerFrame is {} t ? (double?)(t == TimeSpan.Zero ? 0 : 1 / t.TotalSeconds) : null);

    // CombineLatest waits for both inputs, and the multiplier emits at once. With DoubleFramerate,
    // 25 fps becomes 50.
    FramesPerSecondReceived = framesPerSecondReceived
      .CombineLatest(deinterlaceMultiplier, static (v, m) => v is {} v2 ? (double?)(m * v2) : null);

    // While a scope is active the device is polled at once and then every 500 ms. Failures are
    // retried three times with a backoff delay, after which the error is logged and null is
    // emitted.
    var computedFramesPerSecondDevice = workerStartScope
      .Select(v => v == null
        ? Observable.Return<double?>(null)
        : Observable
          .Timer(0.ms(), 500.ms(), schedulers.Default)
          .Select(_ => videoDevice.GetStatistics() is { } stats ? stats.FrameRate : (double?)null)
          .RetryWithBackoffStrategy(3, static t => (t * 50).ms())
          .Catch<double?, Exception>(e =>
          {
            global::MotionCatalyst.Logging.Log.Video.Error(e);
            return Observable.Return<double?>(null);
          }))
      .Switch();

    FramesPerSecondDevice = computedFramesPerSecondDevice
      .CombineLatest(deinterlaceMultiplier, static (v, m) => v is {} v2 ? (double?)(m * v2) : null);
  }

  /// <summary>
  /// Switch keeps only the stream of the latest scope. Defer runs pick at subscription, so an
  /// ObjectDisposedException from reading a disposed pool reaches the Catch and becomes the
  /// fallback value.
  /// </summary>
  private static IObservable<T> PoolStream<T>(
    IObservable<IVideoDeviceStartScope?> workerStartScope, 
    Func<IVideoBufferPool, IObservable<T>> pick, 
    T noPool)
  {
    return workerStartScope
      .Select<IVideoDeviceStartScope?, IObservable<T>>(scope => Observable
        .Defer(() =>
        {
          if (scope?.BufferPool is {} pool)
            return pick(pool);
            
          return Observable.Return(noPool);
        })
        .Catch<T, ObjectDisposedException>(e =>
        {
          global::MotionCatalyst.Logging.Log.Video.Debug(e, "Buffer pool was disposed before its frame statistics could be read");
          
          return Observable.Return(noPool);
        }))
      .Switch();
  }

  public IObservable<int> FramesDropped { get; }
  public IObservable<int> FramesReceived { get; }
  public IObservable<double?> FramesPerSecondReceived { get; }
  public IObservable<double?> FramesPerSecondDevice { get; }
}
