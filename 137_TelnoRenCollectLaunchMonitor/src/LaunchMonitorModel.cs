/*
 * Keeps one launch monitor device in step with the launch monitor settings and reports it to the
 * device-model base class. The constructor subscribes to settings changes and calls Bind, which
 * builds a device for the configured type through CreateDevice and hooks its connection event, and
 * a type change in settings rebinds. Every assignment of a different device to LaunchMonitorDevice
 * disposes the previous one, saves the new type to settings, raises DeviceTypeChanged and
 * refreshes connectivity. TryEnable and CheckConnectivity connect the current device when it is
 * available but not yet connected. GetAvailableDevices probes each known client type for presence.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TelnoRen.Collect.Devices.LaunchMonitor;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.LaunchMonitor
{
    public class LaunchMonitorModel : DataAgnosticDeviceModelBase, ILaunchMonitorModel
    {
        readonly LaunchMonitorSettings _settings;
        readonly IWindowsDeviceModel _windowsDeviceModel;
        readonly DebugSettings _debugSettings;

        /// <summary>
        /// Read directly by Device, TryEnable and CheckConnectivity, while changes go through the
        /// LaunchMonitorDevice setter.
        /// </summary>
        ILaunchMonitorDevice _device;

        /// <summary>
        /// Only settings and windowsDeviceModel are null-checked; CreateDevice reads debugSettings
        /// for GaldaRio and BriteTix, and an exception there is caught and logged, leaving no
        /// device.
        /// </summary>
        public LaunchMonitorModel (LaunchMonitorSettings settings, IWindowsDeviceModel windowsDeviceModel, DebugSettings debugSettings)
        {
            if (settings == null)
                throw new ArgumentNullException ("settings");
            if (windowsDeviceModel == null)
                throw new ArgumentNullException ("windowsDeviceModel");
            
            _settings = settings;
            _windowsDeviceModel = windowsDeviceModel;
            _debugSettings = debugSettings;

            // Settings changes after construction flow back through these handlers into Bind and
            // IsEnabled.
            _settings.DeviceTypeChanged += SettingsDeviceTypeChanged;
            _settings.EnabledChanged += SettingsEnabledChanged;

            IsEnabled = _settings.IsEnabled;

            // Creates the initial device from the saved type; a None type leaves no device.
            Bind (_settings.LaunchMonitorType);
        }

        /// <summary>
        /// Keeps the current device when its type already matches, otherwise replaces it, and only
        /// devices created here get the ConnectedChanged handler that Unbind later removes.
        /// </summary>
        void Bind (LaunchMonitorType type)
        {
            if (LaunchMonitorDevice != null)
            {
                //already have this device
                if (LaunchMonitorDevice.LaunchMonitorType == type)
                    return;

                Unbind ();
            }

            LaunchMonitorDevice = CreateDevice (type);

            // CreateDevice returns null for None and for any type whose construction failed, so
            // there is nothing to subscribe to.
            if (LaunchMonitorDevice == null)
                return;

            LaunchMonitorDevice.ConnectedChanged += DeviceConnectedChanged;
        }

        void Unbind ()
        {
            if (LaunchMonitorDevice != null)
            {
                LaunchMonitorDevice.Dispose ();

                LaunchMonitorDevice.ConnectedChanged -= DeviceConnectedChanged;
                // Clearing through the property raises DeviceTypeChanged and refreshes
                // connectivity, but leaves the saved type in settings unchanged.
                LaunchMonitorDevice = null;
            }
        }

        /// <summary>
        /// Starts with the current device if it reports a connection, then asks each client type's
        /// static probe, skipping a type already listed. Example: a connected TrackMan device is
        /// added first and the TrackMan probe is then skipped.
        /// </summary>
        public IList<LaunchMonitorType> GetAvailableDevices (UsbDeviceModel usbDeviceModel)
        {
            var availableDevices = new List<LaunchMonitorType> ();
            
            if (LaunchMonitorDevice != null)
            {
                //USB devices requiring an active connection
                if (LaunchMonitorDevice.IsDeviceConnected)
                    availableDevices.Add (LaunchMonitorDevice.LaunchMonitorType);
            }
            
            //detect other device types
            if (!availableDevices.Contains (LaunchMonitorType.TrackMan))
            {
                if (TrackManClient.IsAvailableStatic ())
                    availableDevices.Add (LaunchMonitorType.TrackMan);
            }

            if (!availableDevices.Contains (LaunchMonitorType.GaldaRio))
            {
                //we only need the first one found, if this is true
                if (GaldaRioClient.IsAvailableStatic ())
                    availableDevices.Add (LaunchMonitorType.GaldaRio);
            }

            // The BriteTix probe takes the address and port from settings, while the other probes
            // take no arguments.
            if (!availableDevices.Contains (LaunchMonitorType.BriteTix))
            {
                //we only need the first one found, if this is true
                if (BriteTixClient.IsAvailableStatic (_settings.BriteTixIP, _settings.BriteTixPort))
                    availableDevices.Add (LaunchMonitorType.BriteTix);
            }

            if (!availableDevices.Contains (LaunchMonitorType.ForeSight))
            {
                if (ForeSightClient.IsAvailableStatic ())
                    availableDevices.Add (LaunchMonitorType.ForeSight);
            }

            return availableDevices;
        }

        /// <summary>
        /// Reports None when no device exists; setting a different type replaces the device through
        /// the LaunchMonitorDevice setter, which also stores the type in settings.
        /// </summary>
        public LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorDevice != null ? LaunchMonitorDevice.LaunchMonitorType : LaunchMonitorType.None; }
            set
            {
                if (LaunchMonitorDevice != null && LaunchMonitorDevice.LaunchMonitorType == value)
                    return;

                LaunchMonitorDevice = CreateDevice (value);
            }
        }

        #region IDisposable

        /// <summary>
        /// Clears the device through the property, so DeviceTypeChanged subscribers see the type
        /// fall to None.
        /// </summary>
        public override void Dispose ()
        {
            Log.Collect.Debug ("LaunchMonitorModel.Dispose(): Disposing..");
            
            if (LaunchMonitorDevice != null)
                LaunchMonitorDevice.Dispose ();

            LaunchMonitorDevice = null;

            Log.Collect.Debug ("LaunchMonitorModel.Dispose(): Disposed.");
        }

        #endregion

        #region IDataAgnosticDeviceModel

        /// <summary>
        /// Exposes the same instance as LaunchMonitorDevice to the base class.
        /// </summary>
        public override IDataAgnosticDevice Device
        {
            get
            {
                return _device;
            }
        }

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.LaunchMonitor;
            }
        }
        
        /// <summary>
        /// Disabling disposes the device but keeps the reference and always reports success.
        /// Enabling connects an available, unconnected device and then returns IsConnected as the
        /// result.
        /// </summary>
        protected override bool TryEnable (bool doEnable)
        {
            if (!doEnable)
            {
                if (_device != null)
                    _device.Dispose ();

                return true;
            }

            //I am not sure how to know if this launch device is connected
            if (_device != null && _device.IsAvailable () && !_device.IsDeviceConnected)
            {
                _device.Connect ();
            }

            return IsConnected;
        }

        protected override bool RequiresConnectivityPolling
        {
            get
            {
                //I think we aways want to poll the launch monitor device..
                return true;
            }
        }

        /// <summary>
        /// Each call retries a connection when the device is available but not connected, then
        /// reports availability rather than connection state; with no device the result is false.
        /// </summary>
        protected override bool CheckConnectivity ()
        {
            if (_device != null)
            {
                if (_device.IsAvailable () && !_device.IsDeviceConnected)
                    _device.Connect ();
                
                return _device.IsAvailable ();
            }
            return false;
        }

        public override void OnApplicationStartup ()
        {
        }

        public override void OnApplicationExiting ()
        {
        }

        #endregion

        #region ILaunchMonitorModel

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the old device is disposed, the new
        /// type is saved to settings (a null leaves settings untouched), subscribers are told, and
        /// connectivity is recomputed.
        /// </summary>
        public ILaunchMonitorDevice LaunchMonitorDevice
        {
            get { return _device; }
            set
            {
                if (_device == value)
                    return;

                if (_device != null)
                    _device.Dispose ();

                _device = value;

                if (_device != null)
                    _settings.LaunchMonitorType = value.LaunchMonitorType;

                if (_deviceTypeChanged != null)
                    _deviceTypeChanged (this);

                UpdateConnectivity ();
            }
        }


        /// <summary>
        /// Backing delegate for DeviceTypeChanged, invoked from the LaunchMonitorDevice setter with
        /// this model as the argument.
        /// </summary>
        Action<ILaunchMonitorModel> _deviceTypeChanged;

        public event Action<ILaunchMonitorModel> DeviceTypeChanged
        {
            add { _deviceTypeChanged += value; }
            remove { _deviceTypeChanged -= value; }
        }

		/// <summary>
		/// Any connection change reported by the bound device triggers a connectivity refresh.
		/// </summary>
		void DeviceConnectedChanged ()
        {
            UpdateConnectivity ();
        }

        void SettingsEnabledChanged ()
        {
            // Polling is switched on or off together with the enabled flag.
            IsEnabled = _settings.IsEnabled;
            PollConnectivity = IsEnabled;
        }

        void SettingsDeviceTypeChanged ()
        {
            Bind (_settings.LaunchMonitorType);
        }

        #endregion

        /// <summary>
        /// Maps a type to a new client. Any exception, including the NotSupportedException for an
        /// unlisted type and constructor failures, is logged and turned into a null result, so
        /// callers never see it thrown.
        /// </summary>
        private ILaunchMonitorDevice CreateDevice (LaunchMonitorType type)
        {
            ILaunchMonitorDevice device;

            try
            {
                switch (type)
                {
                    case LaunchMonitorType.TrackMan:
                        device = new TrackManClient (_windowsDeviceModel);
                        break;


                    case LaunchMonitorType.GaldaRio:
                        // When the debug flags are on, simulated devices stand in for GaldaRio
                        // and BriteTix.
                        if (_debugSettings.UseFakeGaldaRioDevice)
                            device = new GaldaRioTestDevice ();
                        else
                            device = new GaldaRioClient (_windowsDeviceModel);
                        break;


                    case LaunchMonitorType.ForeSight:
                        device = new ForeSightClient ();
                        break;

                    case LaunchMonitorType.BriteTix:
                        if (_debugSettings.UseFakeBriteTixDevice)
                        {
                            device = new BriteTixTestDevice();
                        }
                        else
                        {
                            // An IP string that IPAddress.Parse rejects falls back to the loopback
                            // address instead of failing device creation.
                            IPAddress ipAddress;
                            try
                            {
                                ipAddress = IPAddress.Parse(_settings.BriteTixIP);
                            }
                            catch (Exception)
                            {
                                //should we alert the user that they didn't put a valid IP Address or just default to loopback..
                                ipAddress = IPAddress.Loopback;
                            }
                            device = new BriteTixClient (ipAddress, _settings.BriteTixPort);
                        }
                        break;

                    // None yields no device without logging an error.
                    case LaunchMonitorType.None:
                        device = null;
                        break;


                    default:
                        throw new NotSupportedException (type.ToString ());
                }
            }
            catch (Exception ex)
            {
                Log.Collect.ErrorFormat ("LaunchMonitorModel.CreateDevice(): {0}\n{1}", type, ex);
                device = null;
            }

            return device;
        }
    }
}
