/*
 * Drives one pressure pad device for the application and keeps it alive. The constructor builds
 * the device for the version's type, wraps it in PressurePadService, initializes it and zero-sets
 * it once; StartMeasuring and StopMeasuring are forwarded to it. The device calls Kick while it is
 * alive. A timer checks that time every five seconds, and if no life sign has come within
 * _deviceTimeOut it disposes the device and binds a new one. Zero-set results come back through
 * StateChanged into IsZeroSet.
 */
using System;
using System.Timers;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Collect.BrisaVo;
using TelnoRen.Collect.Tactilus;
using TelnoRen.Common;
using TelnoRen.Installation.Info;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Collect.PressurePad
{
    public class PressurePadModel : DeviceModelBase, IPressurePadModel, IWatchdog
    {
        #region --- Definitions and private properties ---
        /// <summary>
        /// When the device is out of contact, the time after which the device gets renewed (power cycle and reinitialized).
        /// At the time of writing, this was 5 seconds.
        /// </summary>
        readonly TimeSpan _deviceTimeOut = 5.s();
        readonly PressurePadSettings _settings;
        /// <summary>
        /// Only Init sets this, to true, and only when a device exists; nothing here resets it, so
        /// rebinds after the first successful Init skip ZeroSet.
        /// </summary>
        bool _initialized;
        private IPressurePadDevice _device;
        private readonly Timer _watchDogTimer;
        private DateTime _timeOfLastLifeSign;
        private readonly PressurePadVersion _ppSpecs;
        #endregion

        #region --- Constructor - Init ---
        public PressurePadModel(PressurePadSettings settings, PressurePadVersion ppSpecs)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            _settings = settings;
            _settings.EnabledChanged += Settings_EnabledChanged;
            // Starting the clock at construction gives the first device a full timeout before the
            // watchdog can rebind it.
            _timeOfLastLifeSign = DateTime.Now;
            // This runs before Bind, so Device is still null and any Init here returns at once;
            // Bind then does the zero-set.
            Settings_EnabledChanged(_settings.IsEnabled);
            _ppSpecs = ppSpecs;
            // A null ppSpecs throws NullReferenceException here, after the EnabledChanged handler
            // is already attached.
            Bind(_ppSpecs.MeasurementDeviceType);
            _watchDogTimer = new Timer(_deviceTimeOut.TotalMilliseconds);
            _watchDogTimer.Elapsed += WatchDogTimerElapsed;
            _watchDogTimer.Start();
        }

        void Settings_EnabledChanged(bool doEnable)
        {
            IsEnabled = doEnable;
            if (doEnable)
            {
                Init();
            }
        }

        private void Bind(PressurePadDeviceType deviceType)
        {
            if (Device != null) Unbind();
            Device = CreateDevice(deviceType);

            if (Device != null)
            {
                // The device's life signs come back through Kick, which the watchdog timer checks.
                Device.RegisterWatchdog(this);
                Device.Initialize();
                // Init is called only when the model has not been initialized yet.
                if (!_initialized) Init();
            }
        }

        private void Init()
        {
            if (Device == null)
            {
                // Ignore Init when PressurePad is not connected.
                return;
            }
            Device.ZeroSet();
            _initialized = true;
        }

        public bool IsZeroSet { get; private set; }

        private void Device_StateChanged(PressurePadEvents padEvent)
        {
            switch (padEvent)
            {
                case PressurePadEvents.PressurePadSaveZeroSetOk:
                    IsZeroSet = true;
                    Log.Debug("Pressure pad successfully zero set.");
                    // Both zero-set outcomes end measuring on the device.
                    StopMeasuring();
                    break;
                case PressurePadEvents.PressurePadSaveZeroSetFailed:
                    IsZeroSet = false;
                    Log.Debug("Pressure pad zero set FAILED.");
                    StopMeasuring();
                    break;
            }
        }

        #endregion

        #region --- DeviceModelBase ---

        protected override bool RequiresConnectivityPolling
        {
            get { return true; }
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.PressurePad; }
        }

        public override void Dispose()
        {
            // The timer is stopped first so no later tick rebinds a device that is being disposed.
            _watchDogTimer.Stop();
            if (Device != null)
            {
                Device.Dispose();
            }
            Device = null;
        }

        protected override bool TryEnable(bool doEnable)
        {
            return true;
        }

        protected override bool CheckConnectivity()
        {
            return Device != null && Device.IsConnected;
        }

        /// <summary>
        /// Creates the device.
        /// </summary>
        /// <returns>The device, or null when it could not be created.</returns>
        private static IPressurePadDevice CreateDevice(PressurePadDeviceType deviceType)
        {
            try
            {
                IPressurePadDevice device;
                if (deviceType == PressurePadDeviceType.Tactilus)
                {
                    device = new TactilusDevice();
                }
                else if (deviceType == PressurePadDeviceType.BrisaVo)
                {
                    // A BrisaVo device reads its settings from the global SettingsModel, not from
                    // the settings passed to this model.
                    device = new BrisaVoDevice(ApplicationPaths.SettingsPath, SettingsModel.Instance.Hardware.PressurePad, MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion).PressurePad);
                }
                else
                {
                    throw new NotImplementedException("Pressure pad type not known");
                }
                // Each created device, of either type, is handed back wrapped in
                // PressurePadService rather than as the raw device.
                return new PressurePadService(device);

            }
            catch (Exception e)
            {
                // Any failure, including the NotImplementedException for an unknown type, ends
                // here with null, which Bind treats as no device.
                Log.Debug("Error initializing pressure pad: " + e);
                return null;
            }
        }

        /// <summary>
        /// Removes the reference to the device in this module.
        /// </summary>
        private void Unbind()
        {
            if (Device != null)
            {
                Device.Dispose();
                Device = null;
            }
        }
        #endregion

        #region --- IPressurePadModel ---

        /// <summary>
        /// Fires when the hardware type has changed.
        /// </summary>
        public event Action<IPressurePadModel> DeviceTypeChanged;

        /// <summary>
        /// Tells the pressure pad device to start recording pressure.
        /// </summary>
        /// <exception cref="Exception">
        /// Thrown when IsEnabled is false.
        /// </exception>
        public void StartMeasuring()
        {
            if (!IsEnabled)
            {
                // Being disabled is an error, whereas the next two cases, not initialized and no
                // device, return quietly.
                throw new Exception("It is not allowed to call StartMeasuring() when IsEnabled is false.");
            }
            if (!_initialized)
            {
                Log.Debug("Can't perform StartMeasuring on pressure pad model, call Init() successfully first.");
                return;
            }
            if (Device != null)
            {
                Device.StartMeasuring();
            }
        }

        /// <summary>
        /// Tells the pressure pad device to stop recording.
        /// </summary>
        public void StopMeasuring()
        {
            if (Device != null)
            {
                Device.StopMeasuring();
            }
        }

        public IPressurePadDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (_device != null)
                {
                    // The old device is unsubscribed before the swap so its later events no longer
                    // reach Device_StateChanged.
                    _device.StateChanged -= Device_StateChanged;
                }

                _device = value;

                if (_device != null)
                {
                    _device.StateChanged += Device_StateChanged;
                    // Connectivity is refreshed only when a device is set; assigning null does not
                    // call UpdateConnectivity.
                    UpdateConnectivity();
                }
            }
        }

        public PressurePadDeviceType PressurePadDeviceType { get; set; }
        #endregion

        #region Watchdog

        private void WatchDogTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on pool threads and repeats by default. Stopping
            // it while Bind runs keeps a slow rebind from overlapping the next tick.
            _watchDogTimer.Stop();
            // Each tick is 5 s, so a device that last kicked 4 s before a tick is left alone, and
            // it is rebound at the following tick, 9 s after its last kick.
            if (DateTime.Now - _timeOfLastLifeSign > _deviceTimeOut)
            {
                // The rebind uses the PressurePadDeviceType property, not the type from the
                // version passed to the constructor.
                this.Bind(PressurePadDeviceType);
            }
            _watchDogTimer.Start();
        }

        public void Kick()
        {
            // The device calls this through the watchdog it was given in Bind; each call pushes
            // the timeout window forward.
            _timeOfLastLifeSign = DateTime.Now;
        }

        #endregion
    }
}
