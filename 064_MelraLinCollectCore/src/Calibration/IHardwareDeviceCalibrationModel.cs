/*
 * Exposes calibration state, ability and success as non-blocking observables, plus one cancellable
 * asynchronous attempt that reports success as a boolean.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.Core.Calibration {
    public interface IHardwareDeviceCalibrationModel : IDisposable {
        Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default);
        
        INonBlockingObservable<HardwareDeviceCalibrationState> CalibrationState   { get; }
        INonBlockingObservable<bool>                           CanCalibrate       { get; }
        INonBlockingObservable<bool>                           IsCalibrationOk    { get; }
    }
}
