/*
 * Builds one model for each hardware device type (force plate, launch monitor, pressure pad, video
 * capture, audio trigger), binds each to its manager in the hardware data model, and keeps the
 * settings' enabled flags and an enabled-device list in step with the devices. The constructor
 * creates the polling connectivity model and subscribes the private Bind overloads to the force
 * plate, launch monitor and pressure pad change events. When Init's setup methods later assign
 * those properties, each device is registered with connectivity and gets an EnabledChanged
 * handler. Init must run once before the startup and exit notifications. Dispose stops polling,
 * disposes the devices and clears the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TelnoRen.Collect.Devices;
using TelnoRen.Collect.Devices.PressurePad.BrisaVo;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.LaunchMonitor;
using TelnoRen.Collect.Video;
using TelnoRen.Common;
using TelnoRen.Model.Audio;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Model.Hardware
{
    /// <summary>
    /// Handles interactions with the hardware (resolves differences between hardware types).
    /// Note: not thread safe, event handlers should marshal to UI thread before accessing.
    /// </summary>
    public class HardwareDeviceModel : IHardwareDevices, IDisposable
    {
        /// <summary>
        /// Read when devices are built; the EnabledChanged handler added in Bind also writes device
        /// enabled flags back into it.
        /// </summary>
        private readonly SettingsModel _settings;
        private readonly HardwareDataModel _hardwareDataModel;
        private readonly AudioDevicesModel _audioDevicesModel;
        private readonly IWindowsDeviceModel _windowsDeviceModel;
        private readonly IConnectivityModel _connectivity;

        private IForcePlateModel _forcePlate;
        private ILaunchMonitorModel _launchMonitor;
        private IAudioDeviceModel _audioTrigger;
        /// <summary>
        /// One instance shared by the force plate model and the pressure pad connectivity.
        /// </summary>
        private readonly MotionPlateTestDevices _motionPlateTestDevices;
        private IPressurePadModel _pressurePad;
        private DebugSettings _debugSettings;

        public event Action Initialized;

        public event ForcePlateHandler ForcePlateChanged;
        public event LaunchMonitorHandler LaunchMonitorChanged;
        public event PressurePadHandler PressurePadChanged;
        public event AudioDeviceHandler AudioDeviceChanged;
        public event Action VideoCaptureChanged;

        /// <summary>
        /// Connectivity with hardware devices.
        /// </summary>
        public IConnectivityModel Connectivity
        {
            get { return _connectivity; }
        }

        /// <summary>
        /// Which hardware is being used.
        /// </summary>
        public IEnumerable<DeviceType> EnabledDevices
        {
            get
            {
                // Each get returns a new copy, so callers cannot change the internal list and each
                // call allocates.
                var copy = new List<DeviceType>(_enabledDevices);
                return copy;
            }
            private set
            {
                // Copies the given sequence, so later Add calls on _enabledDevices do not touch
                // the caller's list.
                _enabledDevices = new List<DeviceType>(value);
            }
        }
        private IList<DeviceType> _enabledDevices;

        /// <summary>
        /// Set to null if not present or not working.
        /// </summary>
        public IPressurePadModel PressurePad
        {
            get
            {
                return _pressurePad;
            }
            private set
            {
                // Interface-typed == compares references, so assigning the same instance again
                // raises no event and does not bind it twice.
                if (_pressurePad == value)
                    return;

                var old = _pressurePad;

                _pressurePad = value;

                // The constructor subscribes Bind here, so a new non-null pad is registered with
                // connectivity when it is assigned.
                if (PressurePadChanged != null)
                    PressurePadChanged(old, value);
            }
        }

        public IMotionPlateTestDevices MotionPlateTestDevices
        {
            get { return _motionPlateTestDevices; }
        }

        /// <summary>
        /// Only instantiated when video is enabled in the settings.
        /// </summary>
        public IVideoModel VideoCapture
        {
            get { return _videoCapture; }
            private set
            {
                // Video capture has no subscription to Bind, and this event carries no old or new
                // value.
                if (_videoCapture == value)
                    return;

                _videoCapture = value;

                if (VideoCaptureChanged != null)
                    VideoCaptureChanged();
            }
        }
        private IVideoModel _videoCapture;

        /// <summary>
        /// Data coming in from force plate test device.
        /// </summary>
        public HardwareDataMonitor ForcePlateDataMonitor { get; private set; }

        /// <summary>
        /// Used to readonly update UI just after data is recorded.
        /// </summary>
        public HardwareDataMonitor PressurePadDataMonitor { get; private set; }

        private readonly WorkModel _workModel;

        public IForcePlateModel ForcePlate
        {
            get { return _forcePlate; }
            private set
            {
                if (_forcePlate == value)
                    return;

                var old = _forcePlate;

                _forcePlate = value;

                if(ForcePlateChanged != null)
                    ForcePlateChanged(old, value);
            }
        }

        public IAudioDeviceModel AudioTrigger
        {
            get { return _audioTrigger; }
            private set
            {
                // Unlike the other setters there is no equality check; the event fires for every
                // non-null assignment and never when clearing to null.
                var old = _audioTrigger;
                _audioTrigger = value;
                if (AudioDeviceChanged != null && value != null)
                    AudioDeviceChanged(old, value);
            }
        }

        public ILaunchMonitorModel LaunchMonitor
        {
            get { return _launchMonitor; }
            private set
            {
                if (_launchMonitor == value)
                    return;

                var old = _launchMonitor;

                _launchMonitor = value;

                if (LaunchMonitorChanged != null)
                    LaunchMonitorChanged(old, value);
            }
        }

        /// <summary>
        /// Filled by Init in this order: ForcePlate, PressurePad, LaunchMonitor, AudioTrigger,
        /// VideoCapture. Null before Init; the VideoCapture entry is null when video is disabled.
        /// </summary>
        IDataAgnosticDeviceModel[] _deviceModels;

        public bool IsInitialized { get; private set; }

        public void Dispose()
        {
            Log.Model.Debug("HardwareDeviceModel.Dispose: Stop polling devices");

            // Cleared first; the properties are nulled below, so the setup guards in a later Init
            // would not throw.
            IsInitialized = false;

            // One try covers every device, so an exception from one skips disposal of those after
            // it; the catch logs it and the properties are still cleared below.
            try
            {
                if (_connectivity != null)
                {
                    _connectivity.PollConnectivity = false;
                }

                if (ForcePlate != null)
                {
                    DisposeUtils.Dispose(ForcePlate);
                }

                if (LaunchMonitor != null)
                {
                    DisposeUtils.Dispose(LaunchMonitor);
                }

                if (VideoCapture != null)
                {
                    DisposeUtils.Dispose(VideoCapture);
                }

                if (AudioTrigger != null)
                {
                    DisposeUtils.Dispose(AudioTrigger);
                }

                if (PressurePad != null)
                {
                    DisposeUtils.Dispose(PressurePad);
                }
            }
            catch (Exception e)
            {
                Log.Model.Error("HardwareDeviceModel.Dispose(): Error.", e);
            }

            // Each setter raises its change event with the old device and null; Bind returns early
            // on null.
            LaunchMonitor = null;
            ForcePlate = null;
            VideoCapture = null;
            AudioTrigger = null;
            PressurePad = null;
        }
  
        /// <summary>
        /// Software which does not use all devices does not need them all instantiated.
        /// </summary>
        public void Init()
        {
            // A second call only logs and returns, leaving the existing devices in place.
            if (IsInitialized)
            {
                Log.Model.Error("HardwareDeviceModel.Init(): Already initialized. Bug?");
                return;
            }

            Log.Model.Debug("HardwareDeviceModel.Init().");

            // The list is built from settings before any device exists, so it reflects the
            // configured flags and not device state.
            UpdateEnabledDevices();

            // Each setup throws if its property is already set, so this sequence runs only once
            // per device lifetime.
            SetupForcePlate();

            SetupLaunchMonitor();

            SetupPressurePad();

            SetupVideoCapture();

            SetupMicMonitor();

            // Captures the instances that exist now; later reassignment of a property does not
            // update this array.
            _deviceModels = new IDataAgnosticDeviceModel[]
            {
                ForcePlate,
                PressurePad, 
                LaunchMonitor, 
                this.AudioTrigger, 
                this.VideoCapture
            };

            // Dereferences ForcePlate and PressurePad directly; the setups above always create
            // both, whatever the settings.
            SetupHardwareDataMonitors();

            // Startup notification is sent before IsInitialized is set and before Initialized is
            // raised.
            OnApplicationStartup();

            IsInitialized = true;

            // Subscribers already see IsInitialized as true.
            if (Initialized != null)
                Initialized();
        }

        private void SetupHardwareDataMonitors()
        {
            // used by code measuring time between device data frames that is redistributed to UI
            ForcePlateDataMonitor = new HardwareDataMonitor();
            PressurePadDataMonitor = new HardwareDataMonitor();

            // These lambdas are never unsubscribed and live as long as the device models.
            ForcePlate.Started += (sender, e) => ForcePlateDataMonitor.OnStarted();            
            ForcePlate.DataReceived += (sender, e) =>
            {
                // Only the vector at index 4 of each batch is used; the Time of each of its
                // samples is copied into a list for the monitor.
                IDataVector samples = e.Data[4];
                ForcePlateDataMonitor.OnBatchReceived(samples.Select(sample => sample.Time).ToList());
            };

            // The pressure pad also forwards Stopped to its monitor; the force plate forwards only
            // Started and data.
            PressurePad.Started += (sender, e) => PressurePadDataMonitor.OnStarted();
            PressurePad.Stopped += (sender, e) => PressurePadDataMonitor.OnStopped();
            PressurePad.DataReceived += (sender, e) =>
            {
                PressurePadDataMonitor.OnBatchReceived(e.Data.Select(s => s.TimeStamp).ToList());
            };
        }

        /// <summary>
        /// Send application startup signal to hardware devices.
        /// </summary>
        public void OnApplicationStartup()
        {
            Log.Model.Debug("HardwareDeviceModel.OnApplicationStartup(): Notifying device models of application startup.");

            // Requires Init to have run, because _deviceModels is null until then. Null entries
            // such as a disabled video capture are skipped.
            foreach (var d in _deviceModels)
            {
                if (d != null)
                    d.OnApplicationStartup();
            }
        }

        /// <summary>
        /// Send application exiting signal to hardware devices.
        /// </summary>
        public void OnApplicationExiting()
        {
            Log.Model.Debug("HardwareDeviceModel.OnApplicationExiting(): Notifying device models of application exit.");

            // Also reached through the application's ApplicationExiting event; it has the same
            // Init precondition.
            foreach (var d in _deviceModels)
            {
                if (d != null)
                    d.OnApplicationExiting();
            }
        }

        private void SetupMicMonitor()
        {
            if (AudioTrigger != null)
                throw new Exception("Audio trigger model already instantiated");

            // Assigning a non-null value raises AudioDeviceChanged; this device is not passed
            // through the private Bind.
            AudioTrigger = new AudioTriggerDeviceModel(_audioDevicesModel, _settings.Hardware.AudioTriggerDevice);
            _hardwareDataModel.Managers.AudioTriggerDevice.Bind(AudioTrigger);
        }

        private void SetupVideoCapture()
        {
            if (VideoCapture != null)
                throw new Exception("Video capture model already instantiated");

            // don't even instantiate video capture model if app won't be recording
            var enableVideoCapture = _settings.Video.IsEnabled;
            // When video is disabled the property stays null, no VideoCaptureChanged is raised,
            // and Init stores a null array entry.
            if (!enableVideoCapture)
                return;

            var v = new VideoCapture();
            VideoCapture = v;
            _hardwareDataModel.Managers.VideoCapture.Bind(v);
        }

        private void SetupLaunchMonitor()
        {
            if (LaunchMonitor != null)
                throw new Exception("Launch monitor model already instantiated");

            var lm = new LaunchMonitorModel(_settings.Hardware.LaunchMonitor, _windowsDeviceModel, _settings.Debug);
            // The assignment raises LaunchMonitorChanged, so Bind registers the device with
            // connectivity before the manager binding on the next line.
            this.LaunchMonitor = lm;
            _hardwareDataModel.Managers.LaunchMonitor.Bind(lm);
        }

        private void SetupForcePlate()
        {
            if (ForcePlate != null)
                throw new Exception("Force plate model already instantiated");

            // Shares _motionPlateTestDevices with the pressure pad connectivity built in
            // SetupPressurePad.
            var f = new Collect.Devices.ForcePlate.ForcePlateModel(_settings.Hardware.ForcePlate, _motionPlateTestDevices);
            ForcePlate = f;
            _hardwareDataModel.Managers.ForcePlate.Bind(f);
        }

        private void SetupPressurePad()
        {
            if (PressurePad != null)
                throw new Exception("Pressure pad model already instantiated");

            // Each of the three vendor connectivity objects gets the Windows device model and the
            // same flag value.
            var brisaVoConnectivity = new BrisaVoConnectivity(_windowsDeviceModel, true);
            var zebrisConnectivity = new ZebrisConnectivity(_windowsDeviceModel, true);
            var tactilusConnectivity = new TactilusConnectivity(_windowsDeviceModel, true);
            var deviceFactory = new PressurePadDeviceFactory(new BrisaVoSerialNumberReader());
            var hardware = _settings.Hardware;
            var padSettings = hardware.PressurePad;

            // Combines the three vendor connectivities, the shared test devices, the pad settings
            // and the serial-number-based factory into one connectivity for the pad model.
            var connectivity = new Collect.Devices.PressurePad.PressurePadConnectivity(_motionPlateTestDevices, padSettings, brisaVoConnectivity, zebrisConnectivity, tactilusConnectivity, deviceFactory, hardware);

            // Always instantiate pressure pad model
            PressurePad = new Collect.Devices.PressurePad.PressurePadModel(connectivity, _settings.Hardware.SensorPlate, _settings.Debug, _workModel, hardware);

            _hardwareDataModel.Managers.PressurePad.Bind(PressurePad);
            // Called last, after the model exists and is bound to its manager.
            connectivity.Bind();
        }

        /// <summary>
        /// Watch connectivity changes for a device model.
        /// </summary>
        private void Bind(IDataAgnosticDeviceModel deviceModel)
        {
            // The null check lets Dispose's clearing assignments pass through the change events.
            if (deviceModel == null)
                return;

            _connectivity.Bind(deviceModel);
            deviceModel.EnabledChanged += (sender, e) =>
            {
                // Relies on the device raising EnabledChanged with itself as sender; any other
                // sender gives null and the switch throws.
                var changedDevice = sender as IDataAgnosticDeviceModel;

                // Writes the device's flag to its settings entry; VideoCapture maps to the Video
                // settings instead of Hardware. An unlisted type throws NotSupportedException out
                // of the device's event raise.
                switch (changedDevice.DeviceType)
                {
                    case DeviceType.ForcePlate:                        
                        _settings.Hardware.ForcePlate.IsEnabled = changedDevice.IsEnabled;
                        break;
                    case DeviceType.LaunchMonitor:
                        _settings.Hardware.LaunchMonitor.IsEnabled = changedDevice.IsEnabled;
                        break;
                    case DeviceType.PressurePad:
                        _settings.Hardware.PressurePad.IsEnabled = changedDevice.IsEnabled;
                        break;
                    case DeviceType.VideoCapture:
                        _settings.Video.IsEnabled = changedDevice.IsEnabled;
                        break;
                    case DeviceType.AudioTrigger:
                        _settings.Hardware.AudioTriggerDevice.IsEnabled = changedDevice.IsEnabled;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Rebuilds the list from settings, so EnabledDevices follows the flag just
                // written.
                UpdateEnabledDevices();
            };
        }

        /// <summary>
        /// Adapts the application's ApplicationExiting event signature to the public notification
        /// method.
        /// </summary>
        private void OnApplicationExiting(object sender, EventArgs args)
        {
            OnApplicationExiting();
        }

        private void UpdateEnabledDevices()
        {
            // Starts from an empty list each time. Each Contains check goes through the copying
            // getter, and each type is added at most once, in a fixed order. Example: video and
            // pressure pad enabled gives VideoCapture, then PressurePad.
            EnabledDevices = new List<DeviceType>();

            if (_settings.Hardware.ForcePlate.IsEnabled &&
                !EnabledDevices.Contains(DeviceType.ForcePlate))
                _enabledDevices.Add(DeviceType.ForcePlate);

            if (_settings.Hardware.LaunchMonitor.IsEnabled &&
                !EnabledDevices.Contains(DeviceType.LaunchMonitor))
                _enabledDevices.Add(DeviceType.LaunchMonitor);

            if (_settings.Video.IsEnabled &&
                !EnabledDevices.Contains(DeviceType.VideoCapture))
                _enabledDevices.Add(DeviceType.VideoCapture);

            if (_settings.Hardware.PressurePad.IsEnabled &&
                !EnabledDevices.Contains(DeviceType.PressurePad))
                _enabledDevices.Add(DeviceType.PressurePad);

            if (_settings.Hardware.AudioTriggerDevice.IsEnabled &&
                !EnabledDevices.Contains(DeviceType.AudioTrigger))
                _enabledDevices.Add(DeviceType.AudioTrigger);
        }

        /// <summary>
        /// Matches the ForcePlateHandler signature; prev is not used, and handlers on the old
        /// device stay attached.
        /// </summary>
        private void Bind(IForcePlateModel prev, IForcePlateModel current)
        {
            Bind(current);
        }

        private void Bind(ILaunchMonitorModel prev, ILaunchMonitorModel current)
        {
            Bind(current);
        }

        private void Bind(IPressurePadModel prev, IPressurePadModel current)
        {
            Bind(current);
        }

        public HardwareDeviceModel(SettingsModel settings, HardwareDataModel hardwareDataModel,
            AudioDevicesModel audioDevicesModel, IWindowsDeviceModel windowsDeviceModel, 
            WorkModel workModel, IApplicationModel application)
        {
            _settings = settings;
            _hardwareDataModel = hardwareDataModel;
            _audioDevicesModel = audioDevicesModel;
            _windowsDeviceModel = windowsDeviceModel;
            _workModel = workModel;
            _debugSettings = settings.Debug;
            // Built from hardware settings and shared by the force plate and pressure pad setups.
            _motionPlateTestDevices = new MotionPlateTestDevices(settings.Hardware);
            Log.Model.Info("HardwareDeviceModel.HardwareDeviceModel(): Motion plate version: " + settings.Hardware.MotionPlateVersion);

            // Gives EnabledDevices a list before Init, so the getter works right after
            // construction.
            EnabledDevices = new List<DeviceType>();

            // Polling is on from construction until Dispose turns it off.
            _connectivity = new ConnectivityModel(this) { PollConnectivity = true };

            // With a null application there is no automatic exit notification; callers must invoke
            // OnApplicationExiting themselves.
            if (application != null)
                application.ApplicationExiting += OnApplicationExiting;

            // These subscriptions must exist before Init, or the setup assignments would not
            // register the devices with connectivity or mirror their enabled state into settings.
            ForcePlateChanged += Bind;
            LaunchMonitorChanged += Bind;
            PressurePadChanged += Bind;
        }
    }
}
