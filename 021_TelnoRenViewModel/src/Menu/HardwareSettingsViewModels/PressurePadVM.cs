/*
 * Presents the pressure pad's connection and enabled state and lets the user toggle it or request
 * a connectivity check. The current pad is read through Model, which returns devices.PressurePad
 * at call time; when the devices object swaps pads, PressurePadChanged unbinds the old one and
 * binds the new one. Bind subscribes to the pad's enabled and connected events only under a full
 * license. Those events, like Bind itself, end in UpdateModel, which maps the pad's state to
 * IsConnected and StanceIsEnabled. IsConnected in turn rebuilds the status strings.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Commands;
using System.Windows.Input;
using TelnoRen.Licensing;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class PressurePadVM: ViewModelBase
    {
        public LicenseService LicensingService { get; private set; }

        private readonly HardwareDevices _devices;
        private readonly SettingsModel _settings;

        private string _stanceConnectionStatus;
        private string _stanceConnectionStatusDescription;
        private string _stanceEnabledCheckBoxContent;
        private string _stanceGroupBoxHeader;
        private bool _stanceIsEnabled;
        private bool _licenseStanceSensorsEnabled;
        private bool _isConnected;
        private string _stanceConnectionStatusLabel;
        private readonly IPressurePadModel _deviceModel;

        /// <summary>
        /// licenseService must be non-null, because its license information is read before any
        /// binding.
        /// </summary>
        public PressurePadVM(SettingsModel settings, HardwareDevices devices, LicenseService licenseService)
        {
            if(settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (devices == null)
            {
                throw new ArgumentNullException("devices");
            }

            if(devices.PressurePad == null)
            {
                throw new ArgumentException("devices.PressurePad was null", "devices");
            }

            _settings = settings;
            _devices = devices;

            _deviceModel = devices.PressurePad;

            // This subscription lasts for the lifetime of this view model and lets the view follow
            // a replaced pad.
            devices.PressurePadChanged += PressurePadChanged;

            LicensingService = licenseService;

            if (LicensingService.LicenseInformation.Type == LicenseType.FullLicense)
            {
                LicenseStanceSensorsEnabled = true;
            }

            StanceGroupBoxHeader = "Stance Sensors";
            StanceConnectionStatusDescription = "Connection Status: ";
            // Set explicitly because IsConnected starts false and its setter returns early on an
            // unchanged value, so it would never write the initial status text.
            StanceConnectionStatus = "Disconnected";
            StanceConnectionStatusLabel = StanceConnectionStatusDescription + StanceConnectionStatus;
            StanceEnabledCheckBoxContent = "Enabled";

            if (InDesignMode)
            {
                return;
            }

            Bind(Model);
        }

        /// <summary>
        /// Read on every use, so handlers and commands always act on the pad the devices object
        /// currently holds.
        /// </summary>
        private IPressurePadModel Model
        {
            get
            {
                if (_devices == null)
                {
                    return null;
                }

                return _devices.PressurePad;
            }
        }

        private void Bind(IPressurePadModel model)
        {
            // Event subscription depends on the full-license check. Without a full license
            // UpdateModel still runs once here, but later state changes of the pad reach the view
            // only through a pad swap.
            if(model != null && LicensingService.LicenseInformation.Type == LicenseType.FullLicense)
            {
                model.EnabledChanged += PressurePadEnabledChanged;
                model.ConnectedChanged += PressurePadConnectedChanged;
            }

            UpdateModel(model);
        }

        private void Unbind(IPressurePadModel model)
        {
            // Uses the same condition as Bind, so only handlers that were actually added get
            // removed.
            if (model != null  && LicensingService.LicenseInformation.Type == LicenseType.FullLicense)
            {
                model.EnabledChanged -= PressurePadEnabledChanged;
                model.ConnectedChanged -= PressurePadConnectedChanged;
            }

            // Resets IsConnected to false. In PressurePadChanged, Bind of the new pad runs right
            // after this.
            UpdateModel(null);
        }

        private void PressurePadEnabledChanged(IDataDeviceModel obj)
        {
            // The argument is ignored; the view refreshes from Model, the pad the devices object
            // holds now.
            UpdateModel(Model);
        }

        private void PressurePadConnectedChanged(IDataDeviceModel device)
        {
            // As with the enabled event, the view refreshes from the current Model rather than the
            // sender.
            UpdateModel(Model);
        }

        private void PressurePadChanged(IPressurePadModel oldModel, IPressurePadModel newModel)
        {
            Unbind(oldModel);
            Bind(newModel);
        }

        private void UpdateModel(IPressurePadModel model)
        {
            // A null or disconnected pad only clears IsConnected; StanceIsEnabled keeps its last
            // value.
            if(model == null || model.IsConnected == false)
            {
                IsConnected = false;
                return;
            }

            IsConnected = true;
            // This goes through the setter, which writes the same value back to the model's
            // IsEnabled.
            StanceIsEnabled = model.IsEnabled;
        }


        public bool LicenseStanceSensorsEnabled
        {
            get 
            {
                return _licenseStanceSensorsEnabled;
            }
            set
            {
                _licenseStanceSensorsEnabled = value;
                OnPropertyChanged("LicenseStanceSensorsEnabled");
            }
        }

        public bool StanceIsEnabled
        {
            get { return _stanceIsEnabled; }
            set { 
                _stanceIsEnabled = value;
                OnPropertyChanged("StanceIsEnabled");
                // This writes to the current Model, so it follows a PressurePadChanged swap.
                var model = Model;
                if (model != null) model.IsEnabled = value;
            }
        }

        public string StanceGroupBoxHeader
        {
            get { return _stanceGroupBoxHeader; }
            set
            {
                _stanceGroupBoxHeader = value;
                OnPropertyChanged("StanceGroupBoxHeader");
            }
        }

        public string StanceEnabledCheckBoxContent
        {
            get {
                return _stanceEnabledCheckBoxContent;
            }
            set {
                _stanceEnabledCheckBoxContent = value;
                OnPropertyChanged("StanceEnabledCheckBoxContent");
            }
        }

        public string StanceConnectionStatusLabel
        {
            get { return _stanceConnectionStatusLabel; }
            set
            {
                if (_stanceConnectionStatusLabel == value) return;
                _stanceConnectionStatusLabel = value;
                OnPropertyChanged("StanceConnectionStatusLabel");
            }
        }

        public string StanceConnectionStatusDescription
        {
            get { return _stanceConnectionStatusDescription; }
            set {
                _stanceConnectionStatusDescription = value;
                OnPropertyChanged("StanceConnectionStatusDescription");
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Returns before touching the strings when nothing changed. For example, going
                // from false to true sets the status to "Connected" and the label to "Connection
                // Status: Connected".
                if (_isConnected == value) return;

                _isConnected = value;
                OnPropertyChanged("IsConnected");

                StanceConnectionStatus = _isConnected ? "Connected" : "Disconnected";
                // The label is rebuilt only here and in the constructor, so changing
                // StanceConnectionStatusDescription alone does not update it.
                StanceConnectionStatusLabel = StanceConnectionStatusDescription + StanceConnectionStatus;
            }
        }

        public string StanceConnectionStatus
        { 
            get { 
                return _stanceConnectionStatus;
            }
            set {
                _stanceConnectionStatus = value;
                OnPropertyChanged("StanceConnectionStatus");
            }
        }

        private DelegateCommand _connectCommand;
        public ICommand ConnectCommand { 
            get
            {
                return _connectCommand ?? (_connectCommand = new DelegateCommand(Connect));
            }
        }

        /// <summary>
        /// Only asks the pad to recheck its connection and does not set IsConnected itself. The
        /// view changes later through PressurePadConnectedChanged, which is subscribed only under a
        /// full license.
        /// </summary>
        private void Connect()
        {
            Common.Log.Debug("User requests pressure pad to update its connectivity.");
            var model = Model;
            if (model != null) model.UpdateConnectivity();
        }
    }
}
