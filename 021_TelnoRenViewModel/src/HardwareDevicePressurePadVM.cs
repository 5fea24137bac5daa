/*
 * Presents one pressure pad device to the view layer. The constructor passes the device, capture
 * state, wait model and diagnostics to the base class, then builds calibration, status and
 * transformation view models around the same device. It also formats a fixed summary text from the
 * device's identifier and address. Dispose releases the calibration view model before the base
 * class's resources, and does so only once.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;

namespace TelnoRen.ViewModel;

public sealed class HardwareDevicePressurePadVM : HardwareDeviceVM, IHardwareDevicePressurePadVM
{
    private bool _isDisposed;

    public HardwareDevicePressurePadVM(
        IPressurePadDevice dataDevice,
        MotionCatalyst.Settings.ISettingsModel settings,
        TelnoRen.Model.Interfaces.IControlCaptureStateService controlCaptureStateService,
        TelnoRen.Model.Interfaces.IPleaseWaitModel pleaseWaitModel,
        TelnoRen.Model.Interfaces.ISensorPlateDiagnosticBusinessLogic diagnostics,
        IDialogsVM dialogsVM,
        TelnoRen.Installation.Info.IApplicationPaths applicationPaths,
        string name = null)
        : base(dataDevice, controlCaptureStateService, pleaseWaitModel, diagnostics, name)
    {
        DataDevice = dataDevice;
        // Calibration gets the device, the dialogs, the hardware section of the settings, the
        // application paths and a download endpoint.
        PressurePadCalibration = new PressurePadCalibrationVM(
            dataDevice, dialogsVM, settings.Hardware, applicationPaths,
            "http://downloads.calibration.example/get_calibration.php");
        DeviceStatus = new PressurePadStatusVM(dataDevice);
        TransformationVM = new HardwareDeviceTransformationPressurePadVM(dataDevice, settings.Hardware);
        // The summary is computed once here and stored, so later changes to the identifier or
        // address do not update it.
        PressurePadSensorInfo = FormatPressurePadInformation(dataDevice);
    }

    public IPressurePadDevice DataDevice { get; }

    public override IHardwareDeviceStatusVM DeviceStatus { get; }

    public IPressurePadCalibrationVM PressurePadCalibration { get; }

    public IHardwareDeviceTransformationPressurePadVM TransformationVM { get; }

    public string PressurePadSensorInfo { get; }

    private string FormatPressurePadInformation(IPressurePadDevice device)
    {
        var serialNumber = "";
        var firmware = "";
        var identifier = device.Identifier.Identifier;
        try
        {
                // The identifier is split on '#' or '-'. The first piece is the serial number and
                // the second, if present, is the firmware. For example, "A12#3-4" gives serial A12
                // and firmware 3, and the remaining pieces are dropped. Any exception, such as a
                // null identifier, leaves both values empty.
                var split = identifier.Split('#', '-');
                serialNumber = split[0];
                if (split.Length > 1)
                {
                    firmware = split[1];
                }
            
        }
        catch
        {
            // ignored
        }

        // The address line is added only when the address contains non-whitespace text.
        if (string.IsNullOrWhiteSpace(device.Address.Address))
        {
            return $"Type: {device.Identifier.Type}\nSerial number: {serialNumber}\nFirmware: {firmware}";
        }
        return $"Type: {device.Identifier.Type}\nSerial number: {serialNumber}\nFirmware: {firmware}\nAddress: {device.Address.Address}";
    }

    public override void Dispose()
    {
        // Makes repeated calls do nothing after the first completed disposal.
        if (_isDisposed)
            return;

        try
        {
            PressurePadCalibration.Dispose();
        }
        finally
        {
            // This runs in finally, so base cleanup and the disposed flag happen even if
            // calibration disposal throws; that exception still propagates to the caller.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
