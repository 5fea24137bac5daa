using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.ForcePlate
{
  /// <summary>
  /// Represents a force plate device that supports data streaming, calibration, and error handling for capturing and
  /// analyzing force data.
  /// </summary>
  /// <remarks>
  /// The IForcePlateDevice interface defines methods and events for managing the lifecycle of a force plate device, including starting
  /// and stopping data streaming, handling errors, and performing zero-level calibration. It enables clients to react
  /// to device state changes and error conditions, and to configure device-specific settings such as rotation.
  /// </remarks>
  public interface IForcePlateDevice
    : IHardwareDeviceBuffering<ForcePlateIdentifier, ForcePlateAddress, IForcePlateDataBuffer>
    , IHardwareDeviceCalibrate
  {
    event Action<ForcePlateError> LastErrorChanged;
    event Action<IForcePlateDataBuffer> Started;
    event Action Stopped;
    HardwareDataMonitor DataMonitor { get; }
    ForcePlateError LastError { get; }
    int RotateCcw { get; set; }
    /// <summary>
    /// Applies a stored zero frame to this device.
    /// </summary>
    void SetStoredZeroLevelForDevice(RawForceZeroFrame zeroSetFrame);

    /// <summary>
    /// By default the try variants just call Start; devices can override them to refuse or defer
    /// starting.
    /// </summary>
    IDisposable TryStart(IForcePlateDataBuffer buffer)
    {
      return Start(buffer);
    }

    /// <summary>
    /// The default never calls onYielded.
    /// </summary>
    IDisposable TryStartYielding(IForcePlateDataBuffer buffer, Action onYielded)
    {
      return TryStart(buffer);
    }

    IDisposable TryStartForCapture(IForcePlateDataBuffer buffer)
    {
      return TryStart(buffer);
    }

    /// <summary>
    /// The default reports that no quick tare was done.
    /// </summary>
    Task<bool> TryQuickTareAsync(CancellationToken ct = default)
    {
      return Task.FromResult(false);
    }

    /// <summary>
    /// The default returns a no-op disposable, so there is nothing to suspend or resume.
    /// </summary>
    IDisposable SuspendRoutineTares()
    {
      return System.Reactive.Disposables.Disposable.Empty;
    }
  }
}
