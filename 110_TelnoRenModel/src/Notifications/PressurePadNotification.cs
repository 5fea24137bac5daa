/*
 * Turns the calibration-file error events of one pressure pad into a log warning and a warning
 * dialog for the user. The constructor only stores the pad and the dialog service, and nothing is
 * attached until Init runs. Dispose detaches the two handlers again. The two public static methods
 * map an install result or a load result to the dialog text, so they can also be called without an
 * instance.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;
using System;

namespace TelnoRen.Model.Notifications
{
  /// <summary>
  /// Tells the user, through a warning dialog, when a pressure pad fails to install or load its
  /// calibration (definition) file. Init attaches to the pad's error events; Dispose detaches.
  /// </summary>
  public sealed class PressurePadNotification : IDisposable
  {
    private readonly IPressurePadDevice _pressurePadDevice;
    private readonly IMessageDialogService _messageDialogService;
    /// <summary>
    /// Guards Init and Dispose. Without it, a second Init would attach each handler twice and every
    /// error would show two dialogs, and a Dispose before Init would remove handlers that were
    /// never added.
    /// </summary>
    private bool _isBound;

    public PressurePadNotification(IPressurePadDevice pressurePadDevice, IMessageDialogService messageDialogService)
    {
      _pressurePadDevice = pressurePadDevice ?? throw new ArgumentNullException(nameof(pressurePadDevice));
      _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
    }

    public void Init()
    {
      if (_isBound)
      {
        return;
      }

      _pressurePadDevice.ErrorInstallingDefinitionFile += OnErrorInstallingDefinitionFile;
      _pressurePadDevice.ErrorLoadingDefinitionFile += OnErrorLoadingDefinitionFile;
      _isBound = true;
    }

    public void Dispose()
    {
      if (!_isBound)
      {
        return;
      }

      _pressurePadDevice.ErrorInstallingDefinitionFile -= OnErrorInstallingDefinitionFile;
      _pressurePadDevice.ErrorLoadingDefinitionFile -= OnErrorLoadingDefinitionFile;
      // With the flag cleared, a later Init attaches the handlers again.
      _isBound = false;
    }

    private void OnErrorInstallingDefinitionFile(object sender, ErrorInstallingDefinitionFileEventArgs args)
    {
      // InstallResult may be null. The ?. then logs an empty result, and the message falls to the
      // default branch.
      Log.Model.Warn($"Calibration install error for the pressure pad with id {_pressurePadDevice.Identifier}: {args.InstallResult?.Result}");
      _messageDialogService.ShowWarningDialog("Calibration Install Error", GetInstallCalibrationErrorMessage(args.InstallResult));
    }

    private void OnErrorLoadingDefinitionFile(object sender, ErrorLoadingCalibrationEventArgs args)
    {
      Log.Model.Warn($"Calibration load error for the pressure pad with id {_pressurePadDevice.Identifier}: {args.LoadResult}");
      _messageDialogService.ShowWarningDialog("Calibration Load Error", GetLoadCalibrationErrorMessage(args.LoadResult));
    }

    /// <summary>
    /// The text shown to the user for a failed calibration file install.
    /// </summary>
    public static string GetInstallCalibrationErrorMessage(InstallDefinitionFileResult installResult)
    {
      // A null result switches on null, which matches no case and reaches default; default then
      // finds no exception either and gives the generic text.
      switch (installResult?.Result)
      {
        case InstallDefinitionFileResultType.ErrorDeletingExisting:
          return "The existing calibration file could not be removed. Close any program using it and try again.";
        case InstallDefinitionFileResultType.ErrorCopying:
          return "The calibration file could not be copied into place. Check that the folder is writable and try again.";
        case InstallDefinitionFileResultType.SourceFileNotFound:
          return "The selected calibration file was not found.";
        case InstallDefinitionFileResultType.DefinitionFileForOtherDevice:
          // The serial lists are joined with a comma and a space, e.g. file serials A and B with
          // device serial C read "file serials A, B, device serials C". Without mismatch details
          // only the short sentence is shown.
          return installResult.Mismatch is { } mismatch
            ? $"The calibration file is for another pressure pad (file serials {string.Join(", ", mismatch.FileSerials)}, device serials {string.Join(", ", mismatch.DeviceSerials)})."
            : "The calibration file is for another pressure pad.";
        default:
          // Covers every result type none of the cases name. The exception's message is added when
          // one is attached.
          return installResult?.Exception is { } ex
            ? $"The calibration file could not be installed: {ex.Message}"
            : "The calibration file could not be installed.";
      }
    }

    /// <summary>
    /// The text shown to the user for a failed calibration file load.
    /// </summary>
    public static string GetLoadCalibrationErrorMessage(LoadDefinitionFileResult loadResult)
    {
      // Each named load result gets its own advice; any other value gets the general sentence.
      switch (loadResult)
      {
        case LoadDefinitionFileResult.FileNotFound:
          return "No calibration file was found for the pressure pad. Install its calibration file.";
        case LoadDefinitionFileResult.DeviceNotReady:
          return "The pressure pad was not ready to load its calibration file. Try to replug the device.";
        case LoadDefinitionFileResult.NotSupported:
          return "The pressure pad does not support calibration files.";
        case LoadDefinitionFileResult.NotLoaded:
          return "The calibration file of the pressure pad is not loaded.";
        case LoadDefinitionFileResult.InvalidCalibrationFile:
          return "The calibration file of the pressure pad is invalid. Install a valid calibration file.";
        case LoadDefinitionFileResult.DefinitionFileForOtherDevice:
          return "The installed calibration file is for another pressure pad. Install the calibration file of this device.";
        default:
          return "The calibration file of the pressure pad could not be loaded.";
      }
    }
  }
}
