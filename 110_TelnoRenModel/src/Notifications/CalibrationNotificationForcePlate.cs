/*
 * Turns calibration activity reported by a device-calibration aggregator into dialog messages sent
 * over the MVVM Light default messenger. Init subscribes two handlers to the aggregator passed to
 * the constructor, and Dispose removes them. Before a calibration, the request handler shows a
 * yes/no question dialog and waits for it through a TaskCompletionSource that the dialog's
 * response callback completes. If the answer is not consent, the handler denies the request. When
 * a calibration ends, the result value chooses the header, the message and the dialog kind, or no
 * dialog at all.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MotionCatalyst.Logging;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces.Messages;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.Notifications;

public sealed class CalibrationNotificationForcePlate : IDisposable
{
    private readonly IDeviceCalibrationAggregatorModel _deviceCalibrationAggregatorModel;
    /// <summary>
    /// The aggregator this instance is currently subscribed to, kept so Unbind detaches from that
    /// same object; it is null until Bind runs.
    /// </summary>
    private IDeviceCalibrationAggregatorModel? _calibrationAggregator;

    public CalibrationNotificationForcePlate(IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel)
    {
        _deviceCalibrationAggregatorModel = deviceCalibrationAggregatorModel;
    }

    public void Dispose()
    {
        Unbind();
        CloseAll();
    }

    /// <summary>
    /// Events reach this class only after Init; calling it again is harmless because Bind unbinds
    /// first.
    /// </summary>
    public void Init()
    {
        Bind(_deviceCalibrationAggregatorModel);
    }

    private void Bind(IDeviceCalibrationAggregatorModel devicesCalibrationAggregator)
    {
        // Without this, each further Bind would add a second copy of each handler, and every
        // calibration event would then send duplicate dialogs.
        Unbind();

        _calibrationAggregator = devicesCalibrationAggregator;
        // A null aggregator leaves nothing subscribed, and a later Unbind returns early.
        if (_calibrationAggregator is null)
        {
            return;
        }

        devicesCalibrationAggregator.CalibrationEnded += SensorPlateOnCalibrationEnded;
        devicesCalibrationAggregator.RequestsToCalibrate += OnRequestsToCalibrateAsync;

    }

    private void CloseAll()
    {
    }

    /// <summary>
    /// Only a declined answer calls DenyRequest; an accepted answer leaves args untouched.
    /// </summary>
    private async Task OnRequestsToCalibrateAsync(RequestsToCalibrateEventHandlerArgs args)
    {
        var hasPermission = await ShowRequestToZeroSetDialogAsync(args.ConsentType);

        if (!hasPermission)
            args.DenyRequest(new RequestToCalibrateDenied("Dialog requesting to calibrate sensor plate", "User declined."));
    }

    /// <summary>
    /// Success and Skipped use the succeeded dialog kind, while Error, WeightTooHeavy,
    /// InvalidCorners and TimedOut use the failed-retry kind. Cancelled, Disconnected and
    /// UserDeclined send nothing, and any other value throws.
    /// </summary>
    private void SensorPlateOnCalibrationEnded(CalibrationEndedEventArgs args)
    {
        switch (args.Result)
        {
            case CalibrationEndedResult.Success:
                Log.Model.Info("Show success dialog.");
                var msgSuccess = new TelnoRenDialogMessage(header: "Calibration Completed", message: "Calibration of sensor plate was successful.", dialog: TelnoRenDialogsEnum.CalibrationSensorPlateSucceeded);
                Messenger.Default.Send(msgSuccess);
                break;
            case CalibrationEndedResult.Error:
                Log.Model.Info("Show error dialog.");
                var msgUnknown = new TelnoRenDialogMessage(header: "Calibration Failed", message: "Calibration of sensor plate failed. Try again.", dialog: TelnoRenDialogsEnum.CalibrationSensorPlateFailedRetry);
                Messenger.Default.Send(msgUnknown);
                break;
            case CalibrationEndedResult.WeightTooHeavy:
            case CalibrationEndedResult.InvalidCorners:
                {
                    Log.Model.Info($"Show calibration failed dialog [{args.Result}].");
                    // The selector keeps the English text of each pair it is given; if TryDescribe
                    // returns false, the generic failure text below is used instead.
                    if (!CalibrationFailureText.TryDescribe(args.Result, args.Results, (_, english) => english, out var failureHeader, out var failureMessage))
                    {
                        failureHeader = "Calibration Failed";
                        failureMessage = "Calibration of sensor plate failed. Try again.";
                    }
                    var msg = new TelnoRenDialogMessage(
                        header: failureHeader,
                        message: failureMessage,
                        dialog: TelnoRenDialogsEnum.CalibrationSensorPlateFailedRetry);
                    Messenger.Default.Send(msg);
                    break;
                }
            case CalibrationEndedResult.TimedOut:
                {
                    Log.Model.Info("Show timeout dialog.");
                    var msg = new TelnoRenDialogMessage(header: "Calibration Failed", message: "No data was received from the sensor plate. Try to replug the device, then try again.", dialog: TelnoRenDialogsEnum.CalibrationSensorPlateFailedRetry);
                    Messenger.Default.Send(msg);
                    break;
                }
            case CalibrationEndedResult.Skipped:
                {
                    Log.Model.Info("Show skipped dialog.");
                    var msg = new TelnoRenDialogMessage(header: "Calibration Skipped", message: "No calibration was performed. The sensor plate does not need calibration.", dialog: TelnoRenDialogsEnum.CalibrationSensorPlateSucceeded);
                    Messenger.Default.Send(msg);
                    break;
                }
            // These results end with no dialog and no log line.
            case CalibrationEndedResult.Cancelled:
            case CalibrationEndedResult.Disconnected:
            case CalibrationEndedResult.UserDeclined:
                break;
            default:
                // Because this runs inside the event handler, a result value not listed above
                // raises an exception in the aggregator's call to CalibrationEnded.
                throw new NotImplementedException($"CalibrationEndedResult: {args.Result}");
        }
    }


    /// <summary>
    /// The returned task stays pending until the dialog's response handler runs; there is no
    /// timeout.
    /// </summary>
    private Task<bool> ShowRequestToZeroSetDialogAsync(ForcedCalibrationUserConsentType consentType)
    {
        var tcs = new TaskCompletionSource<bool>();
        Log.General.Debug("Showing dialog asking user to approve calibration of force plate.");

        // Build response handler, used by both buttons to finish the task.
        NotificationMessageAction<MessageBoxResult> responseHandler = new NotificationMessageAction<MessageBoxResult>(string.Empty, (result) =>
        {
            // OK or Yes count as consent; any other result, such as No, completes the task with
            // false.
            tcs.SetResult(result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
        });

        string headers;
        string bodyText;
        string[] labels;
        switch (consentType)
        {
            case ForcedCalibrationUserConsentType.Retry:
                headers = "Failed to Calibrate the Sensor Plate";
                bodyText = "Failed to calibrate the sensor plate. Please make sure nothing is on top of it, then retry.\n\nYou will not be able to use the sensor plate without calibrating it first.";
                // Two labels, one for each button of the YesNo dialog sent below.
                labels = new[] { "Yes, nothing is on the plate", "Use old calibration" };
                break;
            case ForcedCalibrationUserConsentType.AcceptIfRequired:
                headers = "Calibrating the Sensor Plate";
                bodyText = "In order to calibrate the sensor plate, please confirm there is nothing on top of the sensor plate.\n\nYou will not be able to use the sensor plate without calibrating it first.";
                labels = new[] { "Yes, nothing is on the plate", "Do not calibrate" };
                break;
            default:
                // The throw comes before anything is sent, so the awaiting request handler's task
                // faults and no DenyRequest is made.
                throw new NotImplementedException($"ForcedCalibrationUserConsentType: {consentType}");
        }

        var message = new TelnoRenQuestionDialogMessage(headers, bodyText, MessageBoxButton.YesNo, responseHandler, true, labels);
        Messenger.Default.Send(message);
        return tcs.Task;
    }


    /// <summary>
    /// Detaches the same two handlers Bind attached; it does nothing if Bind never stored an
    /// aggregator.
    /// </summary>
    private void Unbind()
    {
        if (_calibrationAggregator is null)
            return;

        _calibrationAggregator.CalibrationEnded -= SensorPlateOnCalibrationEnded;
        _calibrationAggregator.RequestsToCalibrate -= OnRequestsToCalibrateAsync;
    }
}
