using System;
using System.Collections.Generic;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Conflict is declared first, so a default ConnectivityState value is Conflict, not Normal.
    /// </summary>
    public enum ConnectivityState
    {
        /// <summary>
        /// A device is connected, disconnected or connecting
        /// </summary>
        Conflict,

        /// <summary>
        /// Normal behavior, no device is connected/disconnected unless ignored
        /// </summary>
        Normal,

        // 110 ConnectivityModel. ToString may print an alias.
        Conflicted = Conflict,

        Connected = Normal
    }

    public interface IConnectivityModel : IDisposable
    {
        event Action ConflictResolved;

        event Action ConflictStarted;

        event Action<ConnectivityState> ConnectivityChanged;

        event Action<IDataDeviceModel> DeviceDisconnected;

        event Action<IDataDeviceModel> DeviceReconnected;

        /// <summary>
        /// Expected to mirror State being Conflict; ConflictStarted and ConflictResolved mark the
        /// transitions.
        /// </summary>
        bool IsConflicted { get; }

        /// <summary>
        ///     Any device inside this model is connected. This includes devices that are
        ///     in a transitory connecting/disconnecting state.
        /// </summary>
        bool IsConnected(DeviceType type);

        /// <summary>
        ///     Returns true if there is a device of the type specified actively monitoring.
        /// </summary>
        bool IsMonitoring(DeviceType type);

        ConnectivityState State { get; }

        /// <summary>
        /// Disposal comes separately through IDisposable.
        /// </summary>
        void Disable();

        ICollection<IDataDeviceModel> GetConflictedDevices();

        /// <summary>
        ///     Should be called by device models to ignore a device that is in a
        ///     conflicted state (not connected/reconnected) an allow other devices
        ///     to operate without exception.
        /// </summary>
        void IgnoreDisconnectedDevicesForNow();

        /// <summary>
        /// Lets callers force a fresh evaluation instead of waiting for device events.
        /// </summary>
        void RecheckConnectivity();
    }
}
