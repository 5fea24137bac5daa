/*
 * Turns a detected sensor plate descriptor and its hardware devices into a sensor plate view model
 * with one child view model per wrapped device. The public method uses the descriptor's type to
 * pick which devices to wrap. CreateHardwareDeviceVM chooses the child class by device interface,
 * and the private overload hands the children and the shared services to SensorPlateDeviceVM. All
 * services come in through the constructor and are reused for every view model built, so one
 * factory instance serves any number of plates.
 */
using System;
using System.Linq;
using System.Windows;

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework;
using MotionCatalyst.Settings;

using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    /// <summary>
    ///     Factory class for creating the <see cref="ISensorPlateDeviceVM"/> instances.
    /// </summary>
    public sealed class SensorPlateDeviceVMFactory : ISensorPlateDeviceVMFactory
    {
        private readonly IActiveSensorPlateLayoutModel    _activeSensorPlateLayoutModel;
        private readonly IApplicationPaths                _applicationPaths;
        private readonly IControlCaptureStateService      _controlCaptureStateService;
        private readonly IDeviceCalibrationAggregatorModel _deviceCalibrationAggregator;
        private readonly IDeviceLayoutModel               _deviceLayoutModel;
        private readonly IDialogsVM                       _dialogsVM;
        private readonly IPleaseWaitModel                 _pleaseWaitModel;
        private readonly ISchedulers                      _schedulers;
        private readonly ISensorPlateDiagnosticBusinessLogic _sensorPlateDiagnostics;
        private readonly ISettingsModel                   _settingsModel;
        private readonly IMessageDialogService            _messageDialogService;
        private readonly ISportActivityModel              _sportActivityModel;
        private readonly IPressurePadDevicesModel         _pressurePadDevicesModel;

        /// <summary>
        ///     Constructor for creating the instances.
        /// </summary>
        public SensorPlateDeviceVMFactory(ISchedulers schedulers, ISettingsModel settingsModel, IDialogsVM dialogsVM,
            IControlCaptureStateService controlCaptureStateService, IPleaseWaitModel pleaseWaitModel,
            ISensorPlateDiagnosticBusinessLogic sensorPlateDiagnostics, IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            IDeviceLayoutModel deviceLayoutModel, IApplicationPaths applicationPaths, IDeviceCalibrationAggregatorModel deviceCalibrationAggregator,
            IMessageDialogService messageDialogService, ISportActivityModel sportActivityModel = null, IPressurePadDevicesModel pressurePadDevicesModel = null)
        {
            // These three are stored without a null check. The sport activity and pressure pad
            // models default to null, and a missing sport model passes a null sport to each plate.
            _pressurePadDevicesModel = pressurePadDevicesModel;
            _messageDialogService = messageDialogService;
            _sportActivityModel = sportActivityModel;
            // Every other dependency is required, and a null one fails construction with
            // ArgumentNullException naming the parameter.
            _schedulers = schedulers ?? throw new ArgumentNullException("schedulers");
            _settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
            _dialogsVM = dialogsVM ?? throw new ArgumentNullException("dialogsVM");
            _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException("pleaseWaitModel");
            _sensorPlateDiagnostics = sensorPlateDiagnostics ?? throw new ArgumentNullException("sensorPlateDiagnostics");
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException("activeSensorPlateLayoutModel");
            _deviceLayoutModel = deviceLayoutModel ?? throw new ArgumentNullException("deviceLayoutModel");
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException("applicationPaths");
            _controlCaptureStateService = controlCaptureStateService ?? throw new ArgumentNullException("controlCaptureStateService");
            _deviceCalibrationAggregator = deviceCalibrationAggregator ?? throw new ArgumentNullException("deviceCalibrationAggregator");
        }

        /// <inheritdoc
        ///     cref="CreateSensorPlateDeviceVM" />
        public ISensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices)
        {
            // Both arrays are built up front, although each single-device case reads only one of
            // them.
            IForcePlateDevice[] forcePlateDevices = descAndDevices.Devices.OfType<IForcePlateDevice>().ToArray();
            IPressurePadDevice[] pressurePadDevices = descAndDevices.Devices.OfType<IPressurePadDevice>().ToArray();

            // Both pressure pad descriptor kinds, and the force plate kind, wrap only the first
            // device of the matching type; First throws InvalidOperationException if there is
            // none. A multi-plate wraps every device in list order: for example, a force plate
            // followed by a pressure pad gives a force plate child, then a pressure pad child. Any
            // other descriptor type throws ArgumentOutOfRangeException.
            return descAndDevices.SensorPlateDevice switch
            {
                SensorPlateDevicePressurePadWithVersion => CreateSensorPlateDeviceVM(descAndDevices,
                    new IHardwareDeviceVM[]
                    {
                        CreateHardwareDeviceVM(pressurePadDevices.First())
                    }),
                SensorPlateDevicePressurePad => CreateSensorPlateDeviceVM(descAndDevices,
                    new IHardwareDeviceVM[]
                    {
                        CreateHardwareDeviceVM(pressurePadDevices.First())
                    }),
                SensorPlateDeviceForcePlate => CreateSensorPlateDeviceVM(descAndDevices, new IHardwareDeviceVM[]
                {
                    CreateHardwareDeviceVM(forcePlateDevices.First())
                }),
                SensorPlateDeviceMultiPlate =>
                    CreateSensorPlateDeviceVM(descAndDevices,
                        descAndDevices.Devices.Select(CreateHardwareDeviceVM).ToArray()),
                _ => throw new ArgumentOutOfRangeException("SensorPlateDevice")
            };
        }

        /// <summary>
        /// The force plate case is tested first, so a device implementing both interfaces becomes a
        /// force plate child. A device implementing neither throws ArgumentOutOfRangeException,
        /// which in the multi-plate case stops the whole plate from being built.
        /// </summary>
        private IHardwareDeviceVM CreateHardwareDeviceVM(IDataDeviceModel device)
        {
            switch (device)
            {
                case IForcePlateDevice forcePlate:
                    return new HardwareDeviceForcePlateVM(forcePlate, _settingsModel, _controlCaptureStateService,
                        _pleaseWaitModel, _sensorPlateDiagnostics);
                case IPressurePadDevice pressurePad:
                    // Pressure pads also receive the dialogs, the application paths, the message
                    // dialog service and the pressure pad devices model, which may be null.
                    return new HardwareDevicePressurePadVM(pressurePad, _settingsModel, _controlCaptureStateService,
                        _pleaseWaitModel, _sensorPlateDiagnostics, _dialogsVM,
                        _applicationPaths, _messageDialogService, null, _pressurePadDevicesModel);
                default:
                    throw new ArgumentOutOfRangeException("device");
            }
        }

        /// <summary>
        /// Calls with two arguments resolve to this overload rather than the public single-argument
        /// one. The configuration dialog opener is passed as a delegate rather than invoked here.
        /// </summary>
        private SensorPlateDeviceVM CreateSensorPlateDeviceVM(
            SensorPlateDeviceWithHardwareDevices descAndDevices, params IHardwareDeviceVM[] subDevices)
        {
            return new SensorPlateDeviceVM(descAndDevices, subDevices, _dialogsVM.ShowSensorPlateConfigurationDialog,
                _controlCaptureStateService, _pleaseWaitModel, _sensorPlateDiagnostics,
                _activeSensorPlateLayoutModel, _deviceLayoutModel, _schedulers, _deviceCalibrationAggregator, _sportActivityModel?.Sport);
        }
    }
}
