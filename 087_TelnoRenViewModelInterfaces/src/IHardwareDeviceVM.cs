/*
 * Declares the base hardware device contract that the force plate and pressure pad view models
 * extend. It covers connection, calibration and error state, each with a text form, plus a
 * settable enabled switch, capability flags for calibrating and configuring the sensor plate, the
 * data device, and a status view model.
 */
using MelraLin.Collect.Core;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces.Hardware;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHardwareDeviceVM : IDisposable
    {
        bool CanConfigureSensorPlate { get; }

        string[] ErrorMessages { get; }

        bool HasError { get; }

        ThreeState IsCalibrated { get; }

        string IsCalibratedText { get; }

        bool IsConnected { get; }

        string IsConnectedText { get; }

        bool IsEnabled { get; set; }

        bool CanCalibrate { get; }

        string Name { get; }

        IDataDeviceModel DataDevice { get; }

        IHardwareDeviceStatusVM DeviceStatus { get; }
    }
}
