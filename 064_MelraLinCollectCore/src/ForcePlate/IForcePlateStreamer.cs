using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.ForcePlate
{
  /// <summary>
  /// Outcomes of a quick tare request; only Succeeded means a tare was applied.
  /// </summary>
  public enum QuickTareResult
  {
    Succeeded,
    Busy,
    NoStillWindow,
    StillLoaded,
    NotSupported,
    DeviceNotReady,
    /// <summary>The device rejected the tare request.</summary>
    RequestFailed,
    /// <summary>The tare was issued, but its completion could not be confirmed.</summary>
    IssuedButVerificationUncertain,
    /// <summary>The tare left a load above the acceptance threshold; the existing zero is kept.</summary>
    ResidualLoad
  }

  /// <summary>
  /// Represents a streamer for force plate devices, providing methods to initialize, start, stop, and read data from devices.
  /// </summary>
  public interface IForcePlateStreamer : IDisposable
  {
    /// <summary>
    /// Gets a value indicating whether the streamer is currently measuring.
    /// </summary>
    bool Measuring { get; }

    /// <summary>
    /// Gets a value indicating whether the streamer is ready to start measuring.
    /// </summary>
    bool Ready { get; }

    ZeroLevelMethod ZeroLevelMethod { get; }
    ForcePlateIdentifier Identifier { get; }
    ForcePlateAddress Address { get; }

    /// <summary>
    /// Reads data from the device within the specified timeout.
    /// </summary>
    RawForceSampleList Read(TimeSpan timeout);

    void Initialize();
    IDisposable Start();

    /// <summary>
    /// Optional. Devices that don't support hardware tare keep the default, which returns false.
    /// </summary>
    bool SupportsHardwareTare => false;

    /// <summary>
    /// Optional calibration preparation. The default reports the device as ready.
    /// </summary>
    Task<bool> PrepareForCalibrationAsync(CancellationToken ct = default)
    {
      return Task.FromResult(true);
    }

    /// <summary>
    /// Issue a re-tare. Devices without hardware tare keep the default which returns
    /// <see cref="QuickTareResult.NotSupported"/>.
    /// </summary>
    Task<QuickTareResult> TryQuickTareAsync(QuickTareMode mode = QuickTareMode.Opportunistic, CancellationToken ct = default)
    {
      return Task.FromResult(QuickTareResult.NotSupported);
    }
  }
}
