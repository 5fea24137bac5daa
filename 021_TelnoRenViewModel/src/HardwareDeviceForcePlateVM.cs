/*
 * Extends the general hardware device view model for a force plate. The base gets the device and
 * the shared services. This class adds a status view model, a transformation view model built from
 * the hardware settings, and a fixed sensor description. All three are created once in the
 * constructor from the same device and are not rebuilt later.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.Interfaces;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Hardware;

namespace TelnoRen.ViewModel;

public sealed class HardwareDeviceForcePlateVM : HardwareDeviceVM, IHardwareDeviceForcePlateVM
{
    private bool _isDisposed;

    public HardwareDeviceForcePlateVM(IForcePlateDevice dataDevice, ISettingsModel settings, IControlCaptureStateService controlCaptureStateService, IPleaseWaitModel pleaseWaitModel, ISensorPlateDiagnosticBusinessLogic diagnostics, string? name = null)
        : base(dataDevice, controlCaptureStateService, pleaseWaitModel, diagnostics, name)
    {
        DataDevice = dataDevice;
        DeviceStatus = new ForcePlateStatusVM(dataDevice);
        TransformationVM = new HardwareDeviceTransformationForcePlateVM(dataDevice, settings.Hardware);

        // Computed only once, so a later change to the device's address or identifier does not
        // show up in this text.
        ForcePlateSensorInfo = FormatForcePlateInformation(dataDevice);
    }

    #region Public Properties
    public IForcePlateDevice DataDevice { get; }
    public override IHardwareDeviceStatusVM DeviceStatus { get; }
    public IHardwareDeviceTransformationForcePlateVM TransformationVM { get; }

    public string ForcePlateSensorInfo { get; }
    #endregion

    #region Public Methods

    private string FormatForcePlateInformation(IForcePlateDevice device)
    {
        ForcePlateAddress address = device.Address;

        // Example: type P and serial 42 with a blank address give two lines, "Type: P" then
        // "Serial number: 42". A non-blank address adds a third "Address:" line.
        if (string.IsNullOrWhiteSpace(address.Address))
        {
            return $"Type: {device.Identifier.Type}" +
                        $"\nSerial number: {device.Identifier.Identifier}";
        }
        else
        {
            return $"Type: {device.Identifier.Type}" +
                    $"\nSerial number: {device.Identifier.Identifier}" +
                    $"\nAddress: {device.Address.Address}";
        }
    }

    #region IDisposable

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            // Only base.Dispose runs here, and the flag keeps repeat calls from reaching it again.
            base.Dispose();
            _isDisposed = true;
        }
    }

    #endregion

    #endregion
}
