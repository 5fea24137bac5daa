/*
 * Disposable hub that exposes the live model of each device and the device types that are enabled.
 * Subscribers learn about force plate and launch monitor replacements through events that carry
 * the old and the new model. The Initialized event signals that setup has finished.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;

namespace TelnoRen.Model.Interfaces
{
    public interface IHardwareDevices : IDisposable
    {
        event ForcePlateHandler ForcePlateChanged;
        event LaunchMonitorHandler LaunchMonitorChanged;
        event Action Initialized;

        IEnumerable<DeviceType> EnabledDevices { get; }

        IForcePlateModel ForcePlate { get; }
        ILaunchMonitorModel LaunchMonitor { get; }
        IVideoModel VideoCapture { get; }
        IAudioDeviceModel AudioTrigger { get; }
        IPressurePadModel PressurePad { get; }
        IConnectivityModel Connectivity { get; }
    }
}
