/*
 * Connects to one launch monitor, arms or disarms it, and reports data through parameterless
 * events. Each event is paired with a property that holds the matching value, so a handler reads
 * that property when its event fires. Only Disconnected carries data: the reason the link ended.
 */
using System;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorReceiver : IDisposable {
        LaunchMonitorIdentifier     Identifier  { get; }
        LaunchMonitorAddress        Address     { get; }
        LaunchMonitorMetadata       Metadata    { get; }

        void Arm();
        void Disarm();
        void Connect();
        void Disconnect();

        event Action<DisconnectReasonEnum>  Disconnected;

        event Action            OnLaunchData;
        event Action<string>    OnRawDataReceived;
        event Action            OnSensorStateChanged;
        event Action            OnStrokeConditionsChanged;
        event Action            OnStrokeData;
        event Action            OnTrackerStateChanged;

        LaunchData          LaunchData          { get; }
        SensorState         SensorState         { get; }
        StrokeConditions    StrokeConditions    { get; }
        StrokeData          StrokeData          { get; }
        TrackerState        TrackerState        { get; }
    }
}
