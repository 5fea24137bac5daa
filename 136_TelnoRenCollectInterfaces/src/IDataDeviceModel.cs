/*
 * Contract shared by data device models: connection and enable state with change events, a manual
 * or polled connectivity check, the device type and its name, and the object to lock on for
 * grouped access.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
namespace TelnoRen.Collect.Interfaces
{
    public interface IDataDeviceModel
        : IDisposable
    {
        event Action<IDataDeviceModel> ConnectedChanged;
        event Action<IDataDeviceModel> EnabledChanged;

        void UpdateConnectivity();

        bool IsConnected { get; }
        bool IsEnabled { get; set; }

        string DeviceTypeName { get; }
        DeviceType DeviceType { get; }
        bool PollConnectivity { get; set; }

        object SyncRoot { get; }
    }
}
