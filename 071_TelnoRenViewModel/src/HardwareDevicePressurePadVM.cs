/*
 * Builds the view model for one pressure pad device. The constructor creates the calibration,
 * status and transformation child view models from the same device. It also formats a fixed text
 * summary of the device's identifier and address. Disposal releases the calibration view model
 * before the base class, and a flag makes later calls do nothing. Two interface members are
 * implemented explicitly by forwarding to members declared outside this class.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel {
    public sealed class HardwareDevicePressurePadVM : HardwareDeviceVM, IHardwareDevicePressurePadVM {
        private bool _isDisposed;
        private readonly IMessageDialogService _messageDialogService;

        public HardwareDevicePressurePadVM(
            IPressurePadDevice dataDevice,
            ISettingsModel settings,
            IControlCaptureStateService controlCaptureStateService,
            IPleaseWaitModel pleaseWaitModel,
            ISensorPlateDiagnosticBusinessLogic diagnostics,
            IDialogsVM dialogsVM,
            IApplicationPaths applicationPaths,
            IMessageDialogService messageDialogService,
            string? name = null,
            IPressurePadDevicesModel? pressurePadDevicesModel = null) : base(dataDevice, controlCaptureStateService, pleaseWaitModel, diagnostics, name) {
            _messageDialogService = messageDialogService;
            DataDevice = dataDevice;
            // Calibration receives the hardware settings, application paths, the shared message
            // dialog service and a download endpoint; pressurePadDevicesModel may be null when the
            // caller omits it.
            PressurePadCalibration = new PressurePadCalibrationVM(
                dataDevice, 
                dialogsVM, 
                settings.Hardware, 
                applicationPaths, 
                _messageDialogService,
                apiBaseUrl: "http://downloads.vendor.example/get_calibration.php",
                pressurePadDevicesModel: pressurePadDevicesModel);
            DeviceStatus = new PressurePadStatusVM(dataDevice);
            TransformationVM = new HardwareDeviceTransformationPressurePadVM(dataDevice, settings.Hardware);
            // Computed once here, so later changes to the device identifier or address are not
            // reflected in this text.
            PressurePadSensorInfo = FormatPressurePadInformation(dataDevice);
        }

        public IPressurePadDevice DataDevice { get; }
        public override IHardwareDeviceStatusVM DeviceStatus { get; }
        public IPressurePadCalibrationVM PressurePadCalibration { get; }
        public IHardwareDeviceTransformationPressurePadVM TransformationVM { get; }
        public string PressurePadSensorInfo { get; }

        private string FormatPressurePadInformation(IPressurePadDevice device) {
            var serialNumber = "";
            var firmware = "";

            var identifier = device.Identifier.Identifier;
            try {
                // Splitting on either '#' or '-' turns "1234#5-6" into ["1234","5","6"], giving
                // serial "1234" and firmware "5"; later parts are ignored, and an identifier with
                // no separator becomes the whole serial with empty firmware.
                var id = identifier.Split('#', '-');
                serialNumber = id[0];
                if (id.Length > 1) {
                    firmware = id[1];
                }
            } catch {
                // Silence is golden
            }

            // The address line is added only when the address is not null, empty or whitespace.
            if ( string.IsNullOrWhiteSpace(device.Address.Address) ) {
                return $"Type: {device.Identifier.Type}\nSerial number: {serialNumber}\nFirmware: {firmware}";
            } else {
                return $"Type: {device.Identifier.Type}\nSerial number: {serialNumber}\nFirmware: {firmware}\nAddress: {device.Address.Address}";
            }
        }

        public override void Dispose() {
            if (_isDisposed) {
                return;
            }

            // The finally block still runs the base disposal if calibration disposal throws, and
            // that exception then propagates; if the base disposal throws, the flag stays false.
            try {
                PressurePadCalibration.Dispose();
            }
            finally {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// These explicit implementations expose the base class's DiagnosticsCommand and
        /// EnableSensorEdgeDiagnostics through this interface.
        /// </summary>
        ICommand IHardwareDevicePressurePadVM.DiagnosticsCommand => DiagnosticsCommand;
        bool IHardwareDevicePressurePadVM.EnableSensorEdgeDiagnostics => EnableSensorEdgeDiagnostics;
    }
}
