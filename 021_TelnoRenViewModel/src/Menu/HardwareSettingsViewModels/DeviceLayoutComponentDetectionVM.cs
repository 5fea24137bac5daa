/*
 * Runs component detection for a device layout one step at a time and shows its progress.
 * DetectComponentsCommand calls DetectComponentsAsync, which opens a detector from the layout
 * model. For each layout id it asks for, the code highlights the matching layout entry of the
 * first sensor plate device, awaits detection, plays a completion sound and clears the highlight.
 * Expected detection failures become a dialog message. Any other failure also sends a dialog and
 * is rethrown to the command. IsComponentsDetected follows the layout model's observable.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.WpfFramework.Audio;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Common;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class DeviceLayoutComponentDetectionVM : ReactiveObject, IDeviceLayoutComponentDetectionVM
    {
        private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _hardwareSourcesListVm;
        private readonly IDeviceLayoutModel _deviceLayoutModel;
        private readonly ObservableAsPropertyHelper<bool> _isComponentsDetectedProp;
        private readonly ReactiveCommand<Unit, Unit> _detectComponentsCommand;
        private bool _isDetectingComponents;
        private bool _isDisposed;

        public DeviceLayoutComponentDetectionVM(
            ISensorPlateSettingsVM sensorPlateSettingsVM, 
            IDeviceLayoutModel deviceLayoutModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            if (sensorPlateSettingsVM == null) throw new ArgumentNullException(nameof(sensorPlateSettingsVM));
            if (activeSensorPlateLayoutModel == null) throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            
            _hardwareSourcesListVm = sensorPlateSettingsVM.SensorPlateDevices
                ?? throw new ArgumentNullException(nameof(sensorPlateSettingsVM));

            _deviceLayoutModel = deviceLayoutModel
                ?? throw new ArgumentNullException(nameof(deviceLayoutModel));

            // An unexpected exception sends a generic error dialog and is rethrown, so the
            // command's ThrownExceptions still sees it. The two expected failure types never get
            // here because DetectComponentsAsync handles them.
            _detectComponentsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    await DetectComponentsAsync();
                }
                catch (Exception)
                {
                    Messenger.Default.Send(new TelnoRenDialogMessage("Device component detection error", "Unknown error", MessageBoxButton.OK, TelnoRenDialogsEnum.DeviceDetectionError));
                    throw;
                }
            });

            // If the model's stream fails, the error is logged and the stream ends empty, leaving
            // IsComponentsDetected at its last value.
            _isComponentsDetectedProp = deviceLayoutModel.IsAllComponentsDetected
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving the value of the IsComponentsDetected property");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsComponentsDetected);
        }

        public ICommand DetectComponentsCommand => _detectComponentsCommand;

        public bool IsComponentsDetected => _isComponentsDetectedProp.Value;

        public bool IsDetectingComponents
        {
            get => _isDetectingComponents;
            private set => this.RaiseAndSetIfChanged(ref _isDetectingComponents, value);
        }

        public void Dispose()
        {
            // A second call does nothing. The flag is set in finally, even if a dispose throws.
            if (_isDisposed)
                return;

            try
            {
                _detectComponentsCommand.Dispose();
                _isComponentsDetectedProp.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private async Task DetectComponentsAsync()
        {
            try
            {
                // The detector is disposed whether the loop finishes, returns early or throws.
                using (var layoutDetector = _deviceLayoutModel.BeginDetection())
                {
                    foreach (var layoutIdToDetect in layoutDetector.LayoutEntriesToDetect)
                    {
                        // The first sensor plate device is cast to IMultiPlateLayoutVM. An empty
                        // device list gives null here. A device of another type throws
                        // InvalidCastException, which the command wrapper reports as an unknown
                        // error.
                        var layoutEntryVMForDevice = ((IMultiPlateLayoutVM)FirstCompositeDevice)?.LayoutEntries
                            .FirstOrDefault(p => p.LayoutDeviceIds.Contains(layoutIdToDetect));

                        // A missing entry ends the whole detection, not just this id, so the ids
                        // after it are never detected.
                        if (layoutEntryVMForDevice == null)
                            return;

                        try
                        {
                            // The highlight and busy flag are set before the await and reset in
                            // finally, so a failed or timed-out detection still clears them.
                            layoutEntryVMForDevice.IsHighlighted = true;
                            IsDetectingComponents = true;

                            await layoutDetector.DetectDeviceAndUpdateLayout(layoutIdToDetect);

                            // Plays only after this id was detected without an exception.
                            SoundPlayerService.PlaySound(SoundType.DeviceDetectionComplete);
                        }
                        finally
                        {
                            IsDetectingComponents = false;
                            layoutEntryVMForDevice.IsHighlighted = false;
                        }
                    }
                }
            }
            catch (DeviceLayoutDeviceDetectionException)
            {
                // Both expected failures show the same no-load dialog and are swallowed, so the
                // command completes normally.
                Messenger.Default.Send(new TelnoRenDialogMessage("Device component detection error", "No load detected on any devices", MessageBoxButton.OK, TelnoRenDialogsEnum.DeviceDetectionError));
            }
            catch (TimeoutException)
            {
                Messenger.Default.Send(new TelnoRenDialogMessage("Device component detection error", "No load detected on any devices", MessageBoxButton.OK, TelnoRenDialogsEnum.DeviceDetectionError));
            }
        }

        /// <summary>
        /// Null when the sensor plate device list is empty.
        /// </summary>
        private ISensorPlateDeviceVM FirstCompositeDevice => _hardwareSourcesListVm.FirstOrDefault();
    }
}
