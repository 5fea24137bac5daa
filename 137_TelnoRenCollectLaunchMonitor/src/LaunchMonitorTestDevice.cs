using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Collect.LaunchMonitor
{
    /// <summary>
    /// A test device for automated testing of the launch monitor
    /// </summary>
    public class LaunchMonitorTestDevice : ILaunchMonitorDevice, ITestDataDevice
    {
        /// <summary>Called when [connected changed].</summary>
        public event Action ConnectedChanged;

        /// <summary>Gets a value indicating whether this instance is connected.</summary>
        public bool IsConnected { get; set; }

        /// <summary>Called when [on sensor state changed].</summary>
        public event Action OnSensorStateChanged;

        /// <summary>Called when [on tracker state changed].</summary>
        public event Action OnTrackerStateChanged;

        /// <summary>Called when [on launch data].</summary>
        public event Action OnLaunchData;

        /// <summary>Called when [on stroke data].</summary>
        public event Action OnStrokeData;

        /// <summary>Called when [on stroke conditions changed].</summary>
        public event Action OnStrokeConditionsChanged;

        /// <summary>Gets the state of the sensor.</summary>
        /// <value>The state of the sensor.</value>
        public SensorState SensorState
        {
            // Reading the sensor state always throws; none of the events is ever raised here, so
            // code that reads state only in response to an event never reaches this getter.
            get { throw new NotImplementedException(); }
        }

        /// <summary>Gets the state of the tracker.</summary>
        /// <value>The state of the tracker.</value>
        public TrackerState TrackerState
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>Gets the launch data.</summary>
        /// <value>The launch data.</value>
        public LaunchData LaunchData
        {
            // Launch data is not supported on this device and always throws; a test that reads it
            // directly fails with NotImplementedException.
            get { throw new NotImplementedException(); }
        }

        /// <summary>Gets the stroke data.</summary>
        /// <value>The stroke data.</value>
        public StrokeData StrokeData
        {
            // Stroke data always throws, the same as launch data; no shot data is ever produced by
            // this device.
            get { throw new NotImplementedException(); }
        }

        /// <summary>Gets the stroke conditions.</summary>
        /// <value>The stroke conditions.</value>
        public StrokeConditions StrokeConditions
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>Gets the type of the launch monitor.</summary>
        /// <value>The type of the launch monitor.</value>
        public LaunchMonitorType LaunchMonitorType
        {
            // Fixed device type: any code that branches on the monitor type always takes the
            // TrackMan path when this test device is in use.
            get { return LaunchMonitorType.TrackMan; }
        }

        /// <summary>
        /// Software is available to connect to the launch monitor
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            // Always reports the launch-monitor software as available, so code that checks
            // availability before connecting proceeds against this test device without real
            // hardware.
            return true;
        }

        /// <summary>Gets a value indicating whether this instance is disposing.</summary>
        /// <value><c>true</c> if this instance is disposing; otherwise, <c>false</c>.</value>
        public bool IsDisposing { get; private set; }

        /// <summary>Gets a value indicating whether this instance is disposed.</summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed { get; private set; }



        /// <summary>Connects to the launch monitor.</summary>
        public void Connect()
        {
            
        }


        /// <summary>
        /// Fires when the Launch Monitor has closed its connection to the application
        /// </summary>
        public event Action OnClientClosed;

        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        public void Dispose()
        {
        }
    }
}
