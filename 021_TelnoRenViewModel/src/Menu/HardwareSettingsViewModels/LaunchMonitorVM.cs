/*
 * Drives the launch monitor settings panel from one ILaunchMonitorModel. The constructor
 * subscribes to the model's type, connected and enabled events and, under a full license, calls
 * Bind. Bind resets the view through UpdateModel(null) and then refreshes it from the model.
 * UpdateModel derives the enabled flag, picks the selected type through SetLaunchMonitorType
 * (which also writes that type back to the model), and ends in UpdateConnectivity, which rebuilds
 * the connected list, the per-type connected and selectable flags, and the display names. The two
 * commands only write user choices to the model; the view follows once the model's events fire.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Commands;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class LaunchMonitorVM : ViewModelBase
    {
        /// <summary>
        /// These plain names are kept so that UpdateConnectivity appends the not-connected suffix
        /// to the base name each time, rather than to a name that already carries it.
        /// </summary>
        private readonly string _galdaRioNameDefault;
        private readonly string _trackManNameDefault;

        public LaunchMonitorVM(HardwareSettings settings, IHardwareDevices devices, LicenseService licenseService)
        {

            if (devices == null)
            {
                throw new ArgumentNullException("devices");
            }

            if (devices == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (devices.Connectivity == null)
            {
                throw new ArgumentException("Connectivity property was null", "devices");
            }

            // licenseService must be non-null, because its LicenseInformation is read on the next
            // line.
            LicensingService = licenseService;

            // The add-on flag only feeds LicenseLaunchMonitorEnabled. Whether the model gets bound
            // depends on the separate full-license check further down.
            if (LicensingService.LicenseInformation.AddonFunctions.LaunchMonitor)
            {
                _licenseLaunchMonitorEnabled = true;
            }

            EnabledString = "Enabled";
            DisabledString = "Disabled";
            EnabledCheckBoxContent = EnabledString;
            TryingToConnectString = "Trying to connect..";

            GroupBoxHeader = "Launch Monitor";
            ConnectionStatusLabel = "Connection Status: ";

            GaldaRioName = _galdaRioNameDefault = "GaldaRio";
            TrackManName = _trackManNameDefault = "TrackMan";
            NotConnectedString = "(not connected)";

            ConnectedDevices = new List<LaunchMonitorType>();

            // Events are subscribed only here, not in Bind. They therefore stay attached to this
            // first device object even after Model_DeviceChanged rebinds the view to another
            // model.
            if(devices.LaunchMonitor != null)
            {
                var device = devices.LaunchMonitor;
                device.DeviceTypeChanged += Model_DeviceChanged;
                device.ConnectedChanged += Model_ConnectedChanged;
                device.EnabledChanged += Model_EnabledChanged;
                DeviceModel = devices.LaunchMonitor;
            }

            // The designer gets a fixed sample state and returns before any binding to hardware.
            if (InDesignMode)
            {
                IsLaunchMonitorEnabled = true;
                IsTrackManSelectable = true;
                IsGaldaRioSelected = true;
                return;
            }

            // Without a full license Bind never runs. All flags then stay false, and the names
            // keep their plain defaults with no not-connected suffix, because UpdateConnectivity
            // never runs.
            if (LicensingService.LicenseInformation.Type == LicenseType.FullLicense)
            {
                Bind(DeviceModel);
            }
        }

        public LicenseService LicensingService { get; private set; }

        private ILaunchMonitorModel DeviceModel { get; set; }

        private bool _licenseLaunchMonitorEnabled;
        public bool LicenseLaunchMonitorEnabled
        {
            get
            {
                return _licenseLaunchMonitorEnabled;
            }
            set
            {
                _licenseLaunchMonitorEnabled = value;
                OnPropertyChanged("LicenseLaunchMonitorEnabled");
            }
        }

        private bool _canEnableLaunchMonitor;
        public bool CanEnableLaunchMonitor
        {
            get { return _canEnableLaunchMonitor; }
            set
            {
                if (_canEnableLaunchMonitor == value) return;
                _canEnableLaunchMonitor = value;
                OnPropertyChanged("CanEnableLaunchMonitor");
            }
        }

        private bool _isTrackManSelectable;
        public bool IsTrackManSelectable
        {
            get { return _isTrackManSelectable; }
            set
            {
                if (_isTrackManSelectable == value) return;
                _isTrackManSelectable = value;
                OnPropertyChanged("IsTrackManSelectable");
            }
        }

        private bool _isTrackManSelected;
        public bool IsTrackManSelected
        {
            get { return _isTrackManSelected; }
            set
            {
                if (_isTrackManSelected == value) return;
                _isTrackManSelected = value;
                OnPropertyChanged("IsTrackManSelected");
            }
        }

        private bool _isTrackManConnected;
        public bool IsTrackManConnected
        {
            get { return _isTrackManConnected; }
            set
            {
                if (_isTrackManConnected == value)
                {
                    return;
                }

                _isTrackManConnected = value;
                OnPropertyChanged("IsTrackManConnected");
            }
        }

        private bool _isGaldaRioSelectable;
        public bool IsGaldaRioSelectable
        {
            get { return _isGaldaRioSelectable; }
            set { 
                if (_isGaldaRioSelectable == value) return;
                _isGaldaRioSelectable = value;
                OnPropertyChanged("IsGaldaRioSelectable");
            }
        }

        private bool _isGaldaRioSelected;
        public bool IsGaldaRioSelected
        {
            get { return _isGaldaRioSelected; }
            set { 
                if(_isGaldaRioSelected == value)
                {
                    return;
                }
                _isGaldaRioSelected = value; 
                OnPropertyChanged("IsGaldaRioSelected"); 
            }
        }

        private bool _isGaldaRioConnected;
        public bool IsGaldaRioConnected
        {
            get { return _isGaldaRioConnected; }
            set
            {
                if (_isGaldaRioConnected == value)
                {
                    return;
                }

                _isGaldaRioConnected = value;
                OnPropertyChanged("IsGaldaRioConnected");
            }
        }

        private bool _isLaunchMonitorEnabled;
        public bool IsLaunchMonitorEnabled
        {
            get { return _isLaunchMonitorEnabled; }
            set
            {
                if (_isLaunchMonitorEnabled == value)
                {
                    return;
                }

                _isLaunchMonitorEnabled = value;
                OnPropertyChanged("IsLaunchMonitorEnabled");
            }
        }

        private string _groupBoxHeader;
        public string GroupBoxHeader
        {
            get { return _groupBoxHeader; }
            set
            {
                _groupBoxHeader = value;
                OnPropertyChanged("GroupBoxHeader");
            }
        }

        private string _enabledCheckBoxContent;
        public string EnabledCheckBoxContent
        {
            get { return _enabledCheckBoxContent; }
            set
            {
                _enabledCheckBoxContent = value;
                OnPropertyChanged("EnabledCheckBoxContent");
                OnPropertyChanged("CanEnable");
            }
        }

        private string _trackManName;
        public string TrackManName
        {
            get
            {
                return _trackManName;
            }
            set
            {
                _trackManName = value;
                OnPropertyChanged("TrackManName");
            }
        }

        private string _galdaRioName;
        public string GaldaRioName
        {
            get
            {
                return _galdaRioName;
            }
            set
            {
                _galdaRioName = value;
                OnPropertyChanged("GaldaRioName");
            }
        }

        private string _connectionStatusLabel;
        public string ConnectionStatusLabel
        {
            get { return _connectionStatusLabel; }
            set
            {
                _connectionStatusLabel = value;
                OnPropertyChanged("ConnectionStatusLabel");
            }
        }

        private string _connectionStatus;
        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }

        private string _enabledString;
        public string EnabledString
        {
            get { return _enabledString; }
            set
            {
                if (_enabledString == value) return;
                _enabledString = value;
                OnPropertyChanged("EnabledString");
            }
        }
        private string _disabledString;
        public string DisabledString
        {
            get { return _disabledString; }
            set
            {
                if (_disabledString == value) return;
                _disabledString = value;
                OnPropertyChanged("DisabledString");
            }
        }

        private string _tryingToConnectString;
        public string TryingToConnectString
        {
            get
            {
                return _tryingToConnectString;
            }
            set
            {
                if (_tryingToConnectString == value) return;
                _tryingToConnectString = value;
                OnPropertyChanged("TryingToConnectString");
            }
        }

        private string _notConnectedString;
        public string NotConnectedString
        {
            get { return _notConnectedString; }
            set
            {
                if (_notConnectedString == value) return;
                _notConnectedString = value;
                OnPropertyChanged("NotConnectedString");
            }
        }

        private DelegateCommand _changeTypeCommand;
        public ICommand ChangeTypeCommand
        {
            // The command is created on first access and cached, so the view always binds to the
            // same command instance.
            get { return _changeTypeCommand ?? (_changeTypeCommand = new DelegateCommand(ChangeType)); }
        }

        /// <summary>
        /// Reads the selection flags after the view has set them. TrackMan is checked first, so if
        /// both flags are true TrackMan wins; with neither set, the model gets
        /// LaunchMonitorType.None. It does nothing until a model exists, since SetLaunchMonitorType
        /// writes to DeviceModel.
        /// </summary>
        private void ChangeType()
        {
            if(DeviceModel == null)
            {
                return;
            }

            LaunchMonitorType type;
            if (IsTrackManSelected)
            {
                type = LaunchMonitorType.TrackMan;
            }
            else if (IsGaldaRioSelected)
            {
                type = LaunchMonitorType.GaldaRio;
            }
            else
            {
                type = LaunchMonitorType.None;
            }

            SetLaunchMonitorType(type);
        }

        private DelegateCommand _enableDisableCommand;
        public ICommand EnableDisableCommand
        {
            get { return _enableDisableCommand ?? (_enableDisableCommand = new DelegateCommand(EnableDisable)); }
        }

        /// <summary>
        /// Toggles from _internalIsEnabled, which is the connected-and-enabled state from the last
        /// UpdateModel, not from the model's own flag. It only writes the model; the view's flags
        /// change when the model raises EnabledChanged.
        /// </summary>
        private void EnableDisable()
        {
            bool newVal = !_internalIsEnabled;
            if(DeviceModel != null)
            {
                DeviceModel.IsEnabled = newVal;
            }
        }

        private IList<LaunchMonitorType> _connectedDevices;
        public IList<LaunchMonitorType> ConnectedDevices
        {
            get { return _connectedDevices; }
            set
            {
                // The list is compared by reference, not by contents, so a new list holding the
                // same items still raises the notification.
                if (ReferenceEquals(_connectedDevices, value))
                {
                    return;
                }

                _connectedDevices = value;
                OnPropertyChanged("ConnectedDevices");
            }
        }

        /// <summary>
        /// Unbind clears every flag through UpdateModel(null) before the switch, so nothing from
        /// the previous model survives. This also happens in the constructor, where DeviceModel is
        /// already set when Bind is called.
        /// </summary>
        private void Bind(ILaunchMonitorModel deviceModel)
        {
            if(DeviceModel != null)
            {
                Unbind();
            }

            DeviceModel = deviceModel;
            UpdateModel(deviceModel);
        }

        private void Unbind()
        {
            UpdateModel(null);
        }

        private bool _internalIsEnabled;
        /// <summary>
        /// The enabled flag is true only when the model is both connected and enabled. A
        /// disconnected model reads as disabled whatever its IsEnabled says.
        /// </summary>
        private void UpdateModel(ILaunchMonitorModel deviceModel)
        {
            if(deviceModel == null || !deviceModel.IsConnected)
            {
                _internalIsEnabled = false;
            }else
            {
                _internalIsEnabled = deviceModel.IsEnabled;
            }

            IsLaunchMonitorEnabled = _internalIsEnabled;

            if (deviceModel != null)
            {
                var type = deviceModel.LaunchMonitorType;

                // ConnectedDevices here still holds the list from the previous UpdateConnectivity
                // call, because this method refreshes it only at its end. Right after Bind, Unbind
                // has just set it to an empty list.
                if (type == LaunchMonitorType.None && ConnectedDevices.Count > 0)
                {
                    //User does not have any launch monitor always choose the first one connected
                    SetLaunchMonitorType(ConnectedDevices[0]);
                }else
                {
                    SetLaunchMonitorType(deviceModel.LaunchMonitorType);
                }
            }

            // This runs after IsLaunchMonitorEnabled is set, because the selectable flags it
            // computes are AND-ed with that flag.
            UpdateConnectivity(deviceModel);
        }

        /// <summary>
        /// Writes the type to DeviceModel, not to a passed-in model, so DeviceModel must be
        /// non-null. Every selection change, including the automatic one in UpdateModel, is pushed
        /// to the model.
        /// </summary>
        private void SetLaunchMonitorType(LaunchMonitorType type)
        {
            IsTrackManSelected = type == LaunchMonitorType.TrackMan;
            IsGaldaRioSelected = type == LaunchMonitorType.GaldaRio;
            DeviceModel.LaunchMonitorType = type;
        }

        private void UpdateConnectivity(ILaunchMonitorModel deviceModel)
        {
            // A null model yields an empty list, which turns every connected flag, every
            // selectable flag and CanEnableLaunchMonitor to false.
            var devices = deviceModel != null ? deviceModel.GetConnectedDevices() : new List<LaunchMonitorType>();

            ConnectedDevices = devices;

            IsTrackManConnected = devices.Contains(LaunchMonitorType.TrackMan);
            IsGaldaRioConnected = devices.Contains(LaunchMonitorType.GaldaRio);

            // A type is selectable only when the monitor is enabled and that type is connected.
            // For example, an enabled monitor with only GaldaRio connected gives
            // IsGaldaRioSelectable true and IsTrackManSelectable false.
            IsTrackManSelectable = IsLaunchMonitorEnabled && IsTrackManConnected;
            IsGaldaRioSelectable = IsLaunchMonitorEnabled && IsGaldaRioConnected;

            // Example: when TrackMan is not connected, the name becomes "TrackMan (not
            // connected)", built from the saved default, a space and NotConnectedString.
            TrackManName = IsTrackManConnected
                ? _trackManNameDefault
                : _trackManNameDefault + " " + NotConnectedString;

            GaldaRioName = IsGaldaRioConnected
                ? _galdaRioNameDefault
                : _galdaRioNameDefault + " " + NotConnectedString;

            if (devices.Count > 0)
            {
                CanEnableLaunchMonitor = true;
            }else
            {
                CanEnableLaunchMonitor = false;
            }
        }

        /// <summary>
        /// A type change on the model rebinds the view, which resets and then refreshes every flag.
        /// </summary>
        private void Model_DeviceChanged(ILaunchMonitorModel deviceModel)
        {
            Bind(deviceModel);
        }

        /// <summary>
        /// The flag is first set from IsEnabled, but UpdateModel then recomputes it. A model that
        /// is enabled yet disconnected therefore makes IsLaunchMonitorEnabled go true and then back
        /// to false, raising PropertyChanged twice.
        /// </summary>
        private void Model_EnabledChanged(IDataDeviceModel deviceModel)
        {
            _internalIsEnabled = deviceModel.IsEnabled;
            IsLaunchMonitorEnabled = _internalIsEnabled;

            UpdateModel(deviceModel as ILaunchMonitorModel);
        }

        /// <summary>
        /// A newly connected device is switched on automatically. A disconnect only refreshes the
        /// view and leaves the model's IsEnabled as it was.
        /// </summary>
        private void Model_ConnectedChanged(IDataDeviceModel deviceModel)
        {

            if (deviceModel.IsConnected)
            {
                deviceModel.IsEnabled = true;
            }

            UpdateModel(deviceModel as ILaunchMonitorModel);
        }
    }
}
