/*
 * Builds the view model for one detected sensor plate, together with view models for the hardware
 * devices behind it. CreateSensorPlateDeviceVM chooses the sub-device view models from the plate's
 * kind. The single-device kinds get one pressure pad or force plate view model, and a multi-plate
 * gets one per device. Each sub-device view model comes from CreateHardwareDeviceVM, which picks
 * its class from the device's runtime type. The private overload then wraps the plate description
 * and its sub-devices in a SensorPlateDeviceVM. The factory holds no state beyond the services it
 * passes to every view model it creates.
 */
#region

using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;

#endregion

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class SensorPlateDeviceVMFactory : ISensorPlateDeviceVMFactory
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
        /// Every dependency is required, so a null one throws ArgumentNullException here rather
        /// than later, when a view model is built.
        /// </summary>
        public SensorPlateDeviceVMFactory(ISchedulers schedulers, ISettingsModel settingsModel,
            IDialogsVM dialogsVM, IControlCaptureStateService controlCaptureStateService, IPleaseWaitModel pleaseWaitModel,
            ISensorPlateDiagnosticBusinessLogic sensorPlateDiagnostics, IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            IDeviceLayoutModel deviceLayoutModel, IApplicationPaths applicationPaths)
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

        /// <summary>
        /// Dispatches on the runtime type of descAndDevices.SensorPlateDevice. The single-device
        /// kinds use only the first hardware device of the needed type and ignore any others. If no
        /// device of that type exists, First throws InvalidOperationException.
        /// </summary>
        public ISensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices)
        {
            // Both filtered arrays are built up front, but each single-device case reads only one
            // of them and the multi-plate case reads neither.
            var forcePlateDevices = descAndDevices.Devices.OfType<IForcePlateDevice>().ToArray();
            var pressurePadDevices = descAndDevices.Devices.OfType<IPressurePadDevice>().ToArray();
            ISensorPlateDevice sensorPlateDevice = descAndDevices.SensorPlateDevice;
            switch (sensorPlateDevice)
            {
                // Both pressure pad kinds, with and without version, are handled the same way. The
                // version-aware kind is tested first.
                case SensorPlateDevicePressurePadWithVersion _:
                {
                    var pressurePadVM = CreateHardwareDeviceVM(pressurePadDevices.First());
                    return CreateSensorPlateDeviceVM(descAndDevices, pressurePadVM);
                }
                case SensorPlateDevicePressurePad _:
                {
                    var pressurePadVM = CreateHardwareDeviceVM(pressurePadDevices.First());
                    return CreateSensorPlateDeviceVM(descAndDevices, pressurePadVM);
                }
                case SensorPlateDeviceForcePlate _:
                {
                    var forcePlateVM = CreateHardwareDeviceVM(forcePlateDevices.First());
                    return CreateSensorPlateDeviceVM(descAndDevices, forcePlateVM);
                }
                // Every device in Devices gets a view model, in list order. A device that is
                // neither a force plate nor a pressure pad makes CreateHardwareDeviceVM throw.
                case SensorPlateDeviceMultiPlate _:
                {
                    var hardwareDeviceVMs =
                        descAndDevices.Devices.Select(CreateHardwareDeviceVM).ToArray();
                    return CreateSensorPlateDeviceVM(descAndDevices, hardwareDeviceVMs);
                }
                // A plate kind not matched above is rejected with ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(descAndDevices.SensorPlateDevice));
            }
        }

        /// <summary>
        /// Only the pressure pad view model receives the dialogs view model and application paths;
        /// force plates get the shorter set of services.
        /// </summary>
        private IHardwareDeviceVM CreateHardwareDeviceVM(IDataDeviceModel device)
        {
            switch (device)
            {
                case IForcePlateDevice forcePlate:
                    return new HardwareDeviceForcePlateVM(forcePlate, _settingsModel, _controlCaptureStateService,
                        _pleaseWaitModel, _sensorPlateDiagnostics);
                case IPressurePadDevice pressurePad:
                    return new HardwareDevicePressurePadVM(pressurePad, _settingsModel,
                        _controlCaptureStateService, _pleaseWaitModel, _sensorPlateDiagnostics, _dialogsVM, _applicationPaths);
                // A device of any other type throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(device));
            }
        }

        /// <summary>
        /// Because subDevices is a params array, the single-device cases pass one view model, and
        /// it arrives as a one-element array.
        /// </summary>
        private SensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices,
            params IHardwareDeviceVM[] subDevices)
        {
            // The configuration dialog is passed as a delegate bound to _dialogsVM, so the plate
            // view model can open it without holding the dialogs view model itself.
            return new SensorPlateDeviceVM(descAndDevices, subDevices, _settingsModel,
                _dialogsVM.ShowSensorPlateConfigurationDialog, _controlCaptureStateService, _pleaseWaitModel,
                _sensorPlateDiagnostics, _activeSensorPlateLayoutModel, _deviceLayoutModel, _schedulers);
        }
    }
}
