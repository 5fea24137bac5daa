using System.Reactive.Linq;

using MelraLin.Video.Core;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Frame rate measurement for Mobile Camera sources.
/// Uses device-reported frame rate as the source of truth.
/// </summary>
public sealed class FrameRateMeasurement : IVideoFrameRateMeasurement
{
  /// <summary>
  /// Initializes a new instance of the <see cref="FrameRateMeasurement"/> class.
  /// </summary>
  public FrameRateMeasurement(MobileDevice device, ISchedulers schedulers)
  {
    ArgumentNullException.ThrowIfNull(device);
    ArgumentNullException.ThrowIfNull(schedulers);

    // Received and dropped counts are always zero; only the device-reported rate is used.
    FramesDropped = Observable.Return(0);
    FramesReceived = Observable.Return(0);

    // Primary observable: frame rate from the device
    FramesPerSecondReceived = Observable
      .Timer(0.ms(), 500.ms(), schedulers.Default)
      .Select(_ => (double?)device.CurrentFrameRate)
      .Catch<double?, Exception>(_ => Observable.Return((double?)null));

    // Secondary observable for frame rate metric consumers that expect a separate property
    FramesPerSecondDevice = FramesPerSecondReceived;
  }

  /// <inheritdoc />
  public IObservable<int> FramesDropped { get; }

  /// <inheritdoc />
  public IObservable<double?> FramesPerSecondDevice { get; }

  /// <inheritdoc />
  public IObservable<double?> FramesPerSecondReceived { get; }

  /// <inheritdoc />
  public IObservable<int> FramesReceived { get; }
}
