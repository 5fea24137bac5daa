/*
 * Logs a capture-start failure at error level, using Log.General when no logger is given, and then
 * sends an OK-only generic error dialog. The dialog's title and body come from
 * CaptureStartFailureExplainer, so a device-open failure also gets the camera-in-use hint.
 */
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using System;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Capture;

/// <summary>Logs a capture-start failure and pushes the player-facing dialog message.</summary>
internal static class CaptureStartFailureReporter
{
    public static void Report(Exception exception, Action<TelnoRenDialogMessage> sendMessage, ISCLogger? logger = null)
    {
        (logger ?? Log.General).Error(exception, "Failed");

        sendMessage(new TelnoRenDialogMessage(
            CaptureStartFailureExplainer.Title,
            CaptureStartFailureExplainer.Describe(exception),
            MessageBoxButton.OK,
            TelnoRenDialogsEnum.GenericError));
    }
}
