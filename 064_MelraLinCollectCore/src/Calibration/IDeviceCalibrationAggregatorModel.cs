/*
 * Declares the model that runs calibration across devices and reports on it through events and
 * ReactiveUI properties. RequestsToCalibrate handlers return a Task, so they can be awaited.
 * TryCalibrateAsync reports the outcome as a boolean, and CalibrateAsync returns a
 * CalibrationResult. Both methods take a flag named skipNotificationEvents and a cancellation
 * token.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using Splat;

namespace MelraLin.Collect.Core.Calibration {
    public delegate void CalibrationStartedEventHandler(CalibrationStartedEventArgs args);
    public delegate void CalibrationEndedEventHandler(CalibrationEndedEventArgs args);

    public delegate Task RequestsToCalibrateEventHandler(RequestsToCalibrateEventHandlerArgs args);

    /// <summary>
    /// The later names share values with the first four members. A switch therefore cannot list OK
    /// and Ready as separate cases, and ToString may print any name that belongs to a shared value.
    /// </summary>
    public enum HardwareDeviceCalibrationState {
        Undefined,
        OK,
        CalibrationNotFound,
        CalibrationTooOld,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Calibrated = OK,
        Ok = OK,
        Ready = OK,
        NotCalibrated = CalibrationNotFound,
        CalibrationOld = CalibrationTooOld,
        NotCalibratedZeroLevelExpired = CalibrationTooOld,
    }

    public interface IDeviceCalibrationAggregatorModel : IReactiveObject, IEnableLogger, IDisposable {
        event CalibrationStartedEventHandler CalibrationStarted;
        event CalibrationEndedEventHandler CalibrationEnded;

        event RequestsToCalibrateEventHandler RequestsToCalibrate;

        Task<bool> TryCalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default);
        Task<CalibrationResult> CalibrateAsync(bool skipNotificationEvents = false, CancellationToken ct = default);

        bool IsCalibrationOk { get; }

        event Action? CalibrationChanged;
        bool CanCalibrate     { get; }
        HardwareDeviceCalibrationState CalibrationState { get; }
    }
}
