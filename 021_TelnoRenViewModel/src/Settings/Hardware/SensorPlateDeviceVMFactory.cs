/*
 * Turns each detected sensor plate descriptor, with its hardware devices, into a
 * `SensorPlateDeviceVM` that wraps one or more per-device view models. The constructor only
 * captures the required services. The public create method picks sub-devices by descriptor type:
 * pressure-pad descriptors take the first pressure pad device, a force plate descriptor takes the
 * first force plate device, and a multi-plate descriptor wraps every device.
 * `CreateHardwareDeviceVM` chooses the device view model class from the device's interface, and
 * the `params` overload assembles the final view model with the shared services and the
 * configuration dialog callback.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;

using MotionCatalyst.Settings;

using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using System;
using System.Linq;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    public sealed class SensorPlateDeviceVMFactory : ISensorPlateDeviceVMFactory
    {
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        private readonly IApplicationPaths _applicationPaths;
        private readonly IControlCaptureStateService _controlCaptureStateService;
        private readonly IDeviceLayoutModel _deviceLayoutModel;
        private readonly IDialogsVM _dialogsVM;
        private readonly IPleaseWaitModel _pleaseWaitModel;
        private readonly ISchedulers _schedulers;
        private readonly ISensorPlateDiagnosticBusinessLogic _sensorPlateDiagnostics;
        private readonly ISettingsModel _settingsModel;

        /// <summary>
        /// Every dependency is mandatory; a null argument throws `ArgumentNullException` naming it.
        /// </summary>
        public SensorPlateDeviceVMFactory(ISchedulers schedulers, ISettingsModel settingsModel, IDialogsVM dialogsVM,
                                          IControlCaptureStateService controlCaptureStateService, IPleaseWaitModel pleaseWaitModel,
                                          ISensorPlateDiagnosticBusinessLogic sensorPlateDiagnostics,
                                          IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
                                          IDeviceLayoutModel deviceLayoutModel,
                                          IApplicationPaths applicationPaths)
        {
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
            _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
            _sensorPlateDiagnostics = sensorPlateDiagnostics ?? throw new ArgumentNullException(nameof(sensorPlateDiagnostics));
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            _deviceLayoutModel = deviceLayoutModel ?? throw new ArgumentNullException(nameof(deviceLayoutModel));
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _controlCaptureStateService = controlCaptureStateService ?? throw new ArgumentNullException(nameof(controlCaptureStateService));
        }

        public ISensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices)
        {
            // Devices are split by interface up front; each single-device branch then uses only
            // one of these arrays.
            var forcePlateDevices = descAndDevices.Devices.OfType<IForcePlateDevice>().ToArray();
            var pressureDevices = descAndDevices.Devices.OfType<IPressurePadDevice>().ToArray();
            var sdd = descAndDevices.SensorPlateDevice;

            switch (sdd)
            {
                // Both pressure-pad descriptor types build the same view model from the first
                // pressure pad device.
                case SensorPlateDevicePressurePadWithVersion _:
                    {
                        // `First()` throws `InvalidOperationException` if the descriptor lists no
                        // pressure pad device, and any further pressure pads are ignored.
                        var subDevice = CreateHardwareDeviceVM(pressureDevices.First());

                        return CreateSensorPlateDeviceVM(descAndDevices, subDevice);
                    }

                case SensorPlateDevicePressurePad _:
                    {
                        var subDevice = CreateHardwareDeviceVM(pressureDevices.First());

                        return CreateSensorPlateDeviceVM(descAndDevices, subDevice);
                    }

                case SensorPlateDeviceForcePlate _:
                    {
                        // As above, only the first force plate device is wrapped, and an empty
                        // match throws.
                        var subDevice = CreateHardwareDeviceVM(forcePlateDevices.First());

                        return CreateSensorPlateDeviceVM(descAndDevices, subDevice);
                    }

                case SensorPlateDeviceMultiPlate _:
                    {
                        // Every device is converted in list order; a device that is neither force
                        // plate nor pressure pad makes `CreateHardwareDeviceVM` throw.
                        var subDevices = descAndDevices.Devices.Select(CreateHardwareDeviceVM).ToArray();

                        return CreateSensorPlateDeviceVM(descAndDevices, subDevices);
                    }

                default:
                    // Type patterns never match null, so a null descriptor also lands here;
                    // `nameof` yields just "SensorPlateDevice" as the parameter name.
                    throw new ArgumentOutOfRangeException(nameof(descAndDevices.SensorPlateDevice));
            }
        }

        /// <summary>
        /// The force plate check comes first, so a device that implemented both interfaces would
        /// get the force plate view model.
        /// </summary>
        private IHardwareDeviceVM CreateHardwareDeviceVM(IDataDeviceModel device)
        {
            switch (device)
            {
                case IForcePlateDevice forcePlateDevice:
                    return new HardwareDeviceForcePlateVM(forcePlateDevice,
                                                               _settingsModel,
                                                               _controlCaptureStateService,
                                                               _pleaseWaitModel,
                                                               _sensorPlateDiagnostics);

                case IPressurePadDevice pressurePadDevice:
                    // Pressure pads additionally receive the dialogs view model and application
                    // paths, which the force plate view model does not.
                    return new HardwareDevicePressurePadVM(pressurePadDevice,
                                                           _settingsModel,
                                                           _controlCaptureStateService,
                                                           _pleaseWaitModel,
                                                           _sensorPlateDiagnostics,
                                                           _dialogsVM,
                                                           _applicationPaths);

                default:
                    throw new ArgumentOutOfRangeException(nameof(device));
            }
        }

        /// <summary>
        /// `params` lets single-device branches pass one view model while the multi-plate branch
        /// passes its array; the dialog method group becomes the configuration dialog callback.
        /// </summary>
        private SensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices,
                                                              params IHardwareDeviceVM[] subDevices)
        {
            return new SensorPlateDeviceVM(descAndDevices,
                                           subDevices,
                                           _dialogsVM.ShowSensorPlateConfigurationDialog,
                                           _controlCaptureStateService,
                                           _pleaseWaitModel,
                                           _sensorPlateDiagnostics,
                                           _activeSensorPlateLayoutModel,
                                           _deviceLayoutModel,
                                           _schedulers);
        }
    }
}
