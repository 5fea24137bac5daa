/*
 * Drives detection of the physical components behind a device layout, one layout entry at a time,
 * highlighting each matching entry of the first sensor plate device while it is being detected.
 * The constructor binds the sensor plate device list, builds the detect command and mirrors the
 * model's all-detected flag. The command runs DetectComponentsAsync, which handles cancellation,
 * missing load and timeouts itself; any other exception reaches the command's handler, which logs
 * it and sends a generic error dialog. IsDetectingComponents is true only while a single entry is
 * being awaited.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using IDeviceLayoutComponentDetectionVM = TelnoRen.ViewModel.Interfaces.Settings.Hardware.IDeviceLayoutComponentDetectionVM;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class DeviceLayoutComponentDetectionVM : ReactiveObject, IDeviceLayoutComponentDetectionVM
{
    /// <summary>
    /// Owns the list binding subscription; Dispose ends it.
    /// </summary>
    private readonly DisposableGroup _cds = [];
    private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _hardwareSourcesListVm;
    private readonly IDeviceLayoutModel _deviceLayoutModel;
    private readonly ISoundPlayerService _soundPlayerService;
    private bool _isDetectingComponents;
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _isComponentsDetectedProp;
    private readonly ReactiveCommand<Unit, Unit> _detectComponentsCommand;

    public DeviceLayoutComponentDetectionVM(
        ISensorPlateDevicesListVM sensorPlateDevicesListVM,
        IDeviceLayoutModel deviceLayoutModel,
        ISoundPlayerService soundPlayerService)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateDevicesListVM);

        this._deviceLayoutModel = deviceLayoutModel
                                  ?? throw new ArgumentNullException(nameof(deviceLayoutModel));

        this._soundPlayerService = soundPlayerService;

        // Mirrors the devices list into _hardwareSourcesListVm, whose first item supplies the
        // layout entries that get highlighted.
        sensorPlateDevicesListVM.SensorPlateDevicesList.Connect()
                                .Bind(out this._hardwareSourcesListVm)
                                .SubCatchLog()
                                .AddTo(this._cds);

        this._detectComponentsCommand =
            ReactiveCommand.CreateFromTask(
                async () =>
                {
                    // Exceptions not handled inside DetectComponentsAsync end here and are
                    // reported as an unknown error, so they do not reach the command's own
                    // exception stream.
                    try
                    {
                        await this.DetectComponentsAsync();
                    }
                    catch (Exception e)
                    {
                        Log.VM.Warn(e, "Failed to detect components");
                        Messenger.Default.Send(
                            new TelnoRenDialogMessage(
                                "Device component detection error",
                                "Unknown error",
                                MessageBoxButton.OK,
                                TelnoRenDialogsEnum.TelnoRenFeatureNotAvailable));
                    }
                });

        // Catch logs a failure and completes the stream, so IsComponentsDetected then keeps its
        // last value.
        this._isComponentsDetectedProp = deviceLayoutModel.IsAllComponentsDetected
                                             .Catch((Exception ex) =>
                                                    {
                                                        Log.VM.Error(ex, "Error when retrieving the value of the IsComponentsDetected property");

                                                        return Observable.Empty<bool>();
                                                    })
                                             .ToProperty(this, vm => vm.IsComponentsDetected);
    }

    public ICommand DetectComponentsCommand => this._detectComponentsCommand;
    public bool IsComponentsDetected => this._isComponentsDetectedProp.Value;

    public bool IsDetectingComponents
    {
        get => this._isDetectingComponents;
        // Only DetectComponentsAsync changes this, around each awaited entry.
        private set => this.RaiseAndSetIfChanged(ref this._isDetectingComponents, value);
    }

    public void Dispose()
    {
        // Repeat calls return early; the flag is set in finally even if a disposal throws.
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            this._detectComponentsCommand.Dispose();
            this._isComponentsDetectedProp.Dispose();
            this._cds.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }

    private async Task DetectComponentsAsync()
    {
        try
        {
            using IDeviceLayoutComponentDetector layoutDetector = this._deviceLayoutModel.BeginDetection();

            // The detector from BeginDetection is disposed when the method leaves by any path, and
            // its LayoutEntriesToDetect are walked in order.
            foreach (Guid layoutIdToDetect in layoutDetector.LayoutEntriesToDetect)
            {
                // Finds the first device's entry whose LayoutDeviceIds contains the id; when the
                // device list is empty the result is null as well.
                IPlateLayoutEntryVM? layoutEntryVMForDevice = this.FirstCompositeDevice?.LayoutEntries.FirstOrDefault(p => p.LayoutDeviceIds.Contains(layoutIdToDetect));
                if (layoutEntryVMForDevice is null)
                {
                    // A missing entry stops the whole run, not just this id: with ids A, B and C
                    // and no entry for B, C is never detected, and no dialog is shown.
                    break;
                }

                try
                {
                    // Highlight and busy flag are set before awaiting so the view shows which
                    // entry is expected; the finally clears both whether detection succeeds, fails
                    // or is cancelled.
                    layoutEntryVMForDevice.IsHighlighted = true;
                    this.IsDetectingComponents = true;

                    await layoutDetector.DetectDeviceAndUpdateLayout(layoutIdToDetect);

                    // Plays once per entry, only when detection returned without throwing.
                    this._soundPlayerService.PlaySound(SoundType.Success);
                }
                finally
                {
                    this.IsDetectingComponents = false;
                    layoutEntryVMForDevice.IsHighlighted = false;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (DeviceLayoutDeviceDetectionException)
        {
            // A detection exception and a timeout show the same no-load message, while
            // cancellation ends the run silently; in each case the remaining ids are skipped.
            Messenger.Default.Send(
                new TelnoRenDialogMessage(
                    "Device component detection error",
                    "No load detected on any devices",
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.TelnoRenFeatureNotAvailable));
        }
        catch (TimeoutException)
        {
            Messenger.Default.Send(
                new TelnoRenDialogMessage(
                    "Device component detection error",
                    "No load detected on any devices",
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.TelnoRenFeatureNotAvailable));
        }
    }

    /// <summary>
    /// Null when the bound list is empty.
    /// </summary>
    private ISensorPlateDeviceVM? FirstCompositeDevice => this._hardwareSourcesListVm
                                                              .FirstOrDefault();
}
