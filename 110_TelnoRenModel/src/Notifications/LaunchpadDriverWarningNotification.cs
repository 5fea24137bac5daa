/*
 * Shows a warning dialog once, the first time a boolean observable reports a launchpad driver
 * mismatch. Init subscribes on the given scheduler and keeps only true values; after the first one
 * the subscription completes. The dialog text comes from localization keys, with the device name
 * formatted into the message, and Dispose ends the subscription.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace TelnoRen.Model.Notifications;

public sealed class LaunchpadDriverWarningNotification : IDisposable
{
    internal const string TitleKey = "Dialog.HardwareWarning.AxioForceLaunchpadDriver.Title";
    internal const string MessageKey = "Dialog.HardwareWarning.AxioForceLaunchpadDriver.Message";
    internal const string DeviceNameKey = "Hardware.Device.AxioForceForcePlate";

    private readonly IObservable<bool> _launchpadDriverMismatch;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IScheduler _scheduler;
    private readonly ILocalizationService _localization;
    private IDisposable? _subscription;

    public LaunchpadDriverWarningNotification(IObservable<bool> launchpadDriverMismatch, IMessageDialogService messageDialogService, IScheduler scheduler, ILocalizationService localization)
    {
        _launchpadDriverMismatch = launchpadDriverMismatch ?? throw new ArgumentNullException(nameof(launchpadDriverMismatch));
        _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
        _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    }

    public void Init()
    {
        // Makes Init idempotent so a second call cannot show a second warning.
        if (_subscription is not null)
        {
            return;
        }

        // Example: the sequence false, true, true shows one dialog on the first true, and Take(1)
        // then completes the subscription.
        _subscription = _launchpadDriverMismatch
            .ObserveOn(_scheduler)
            .Where(mismatch => mismatch)
            .Take(1)
            .Subscribe(
                _ => ShowWarning(),
                ex => Log.Model.Error(ex, "Error monitoring the force plate driver."));
    }

    private void ShowWarning()
    {
        // A failure in localization or in the dialog service is only logged and does not reach the
        // observable pipeline.
        try
        {
            _messageDialogService.ShowWarningDialog(
                _localization.GetString(TitleKey, "Force plate driver"),
                _localization.GetFormattedString(MessageKey, _localization.GetString(DeviceNameKey)));
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error showing the force plate driver warning.");
        }
    }

    public void Dispose()
    {
        // Does nothing if Init was never called.
        _subscription?.Dispose();
    }
}
