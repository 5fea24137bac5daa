/*
 * Manages one pressure pad device for measurement. It picks the device from the connectivity
 * object by sensor plate layout and motion plate version, binds to that device's events, and
 * passes the sample batches that a background worker reads to the optional debug multipliers and
 * then to the base class's data event. The device is chosen again at application startup, when the
 * available devices or the motion plate version change, and on every Start. Every switch goes
 * through the PressurePadDevice setter, which unbinds the old device, binds the new one and raises
 * PressurePadDeviceChanged. Start and Stop are paired through _isMeasuring. The definition-file
 * members install, delete and load the calibration file under the hardware calibration directory
 * and record the outcome in DefinitionFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using EltaZa.LightingControl;
using TelnoRen.Collect.HardwareVersions;
using Ionic.Zip;
using Res;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Devices.PressurePad.BrisaVo;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Installation.Info;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Compatibility;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Threads.DataWorker;

namespace TelnoRen.Collect.Devices.PressurePad
{
    /// <summary>
    /// Adds watchdog polling control to the device model base. The selected device lives in
    /// _pressurePadDevice and the measurement state in _isMeasuring, and most members read one or
    /// both.
    /// </summary>
    public class PressurePadModel 
        : DeviceModelBase<IPressureSample>
        , IPressurePadModel
        , IWatchdog
    {
        #region Events:

        /// <summary>
        /// Raised from the PressurePadDevice setter after each real change of device. The event
        /// args carry the new device, which can be null.
        /// </summary>
        public event EventHandler<PressurePadDeviceChangedEventArgs> PressurePadDeviceChanged;
        public event EventHandler DeviceListChanged;
        /// <summary>
        /// Raised by InstallDefinitionFile when the source file does not exist or the previously
        /// installed file cannot be deleted.
        /// </summary>
        public event ErrorInstallingDefinitionFileEventHandler ErrorInstallingDefinitionFile;
        public event ErrorLoadingDefinitionFileEventHandler ErrorLoadingDefinitionFile;
        /// <summary>
        /// Raised on every assignment to DefinitionFile, even when the new value carries the same
        /// result as the old one.
        /// </summary>
        public event Action<DefinitionFileInfo> DefinitionFileChanged;

        #endregion
        #region Fields

        /// <summary>
        /// Set in the constructor from hardwareSettings.PressurePad when hardwareSettings is given.
        /// It supplies the enabled flag and the stored definition-file options.
        /// </summary>
        private readonly PressurePadSettings _ppSettings;
        /// <summary>
        /// Backing field for DefinitionFile. Assign through the property so that
        /// DefinitionFileChanged is raised.
        /// </summary>
        private DefinitionFileInfo _definitionFile;
        /// <summary>
        /// Replaced only through the PressurePadDevice setter, so that binding stays consistent.
        /// The worker reads it through ReadFromDevice.
        /// </summary>
        private IPressurePadDevice _pressurePadDevice;
        
        private readonly IPressurePadConnectivity _connectivity;
        private readonly SensorPlateSettings _sensorPlateSettings;
        private readonly DebugSettings _debugSettings;
        private readonly WorkModel _workModel;
        private readonly HardwareSettings _hardwareSettings;
        /// <summary>
        /// Calls ReadFromDevice to obtain batches and hands each batch to WorkerDataReceived.
        /// Dispose releases it.
        /// </summary>
        private GenericDataWorker<IPressureSample> _worker;
        /// <summary>
        /// True from a Start that completes until the matching Stop. It rejects a second Start and
        /// makes a Stop without a Start do nothing.
        /// </summary>
        private bool _isMeasuring;
        /// <summary>
        /// Starts as true and changes only through SetConnectivityPolling. It is returned to the
        /// base class through RequiresConnectivityPolling.
        /// </summary>
        private bool _isPolling;

        #endregion
        #region Properties

        /// <summary>
        /// Looked up from MotionPlateVersion on every access and not cached, so device selection,
        /// multipliers and polling always follow the current hardware version.
        /// </summary>
        private PressurePadVersion CurrentPressurePadVersion
        {
            get
            {
                return MotionPlateSpecifications.GetFromVersionNumber(_hardwareSettings.MotionPlateVersion).PressurePad;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Wires the settings and connectivity events and creates the worker. It does not pick a
        /// device; that first happens in OnApplicationStartup or Start. Any of the settings
        /// arguments may be null at this point, and the related subscriptions are then skipped.
        /// </summary>
        public PressurePadModel(
            IPressurePadConnectivity connectivity,
            SensorPlateSettings sensorPlateSettings,
            DebugSettings debugSettings,
            WorkModel workModel,
            HardwareSettings hardwareSettings)
        {
            _connectivity = connectivity;
            _sensorPlateSettings = sensorPlateSettings;
            _hardwareSettings = hardwareSettings;
            _debugSettings = debugSettings;
            _workModel = workModel;

            // Connectivity polling is on by default until SetConnectivityPolling turns it off.
            _isPolling = true;

            if (hardwareSettings != null)
            {
                _ppSettings = hardwareSettings.PressurePad;
                hardwareSettings.MotionPlateVersionChanged += HardwareSettingsOnMotionPlateVersionChanged;
            }

            if (_ppSettings != null)
            {
                _ppSettings.EnabledChanged += SettingsEnabledChanged;
                // Called once right away so that IsEnabled matches the stored setting before any
                // change event fires.
                SettingsEnabledChanged(_ppSettings.IsEnabled);
            }

            if (connectivity != null)
            {
                connectivity.NewDevicesAdded += ConnectivityOnNewDevicesAdded;
                connectivity.AvailableDevicesChanged += ConnectivityOnAvailableDevicesChanged;
            }

            // The worker's read delegate is ReadFromDevice, which yields null whenever no device
            // is selected.
            _worker = new GenericDataWorker<IPressureSample>(
                "Pressure pad",
                ReadFromDevice);
            _worker.DataReceived += WorkerDataReceived;

            // The initial state has no file, so IsDefinitionFileInstalled is false until a load
            // records one.
            DefinitionFile = new DefinitionFileInfo(LoadDefinitionFileResult.NotLoaded, null);
        }
        #endregion

        /// <summary>
        /// A version change alters CurrentPressurePadVersion, and with it the device type and lists
        /// used in selection, so the device is chosen again.
        /// </summary>
        private void HardwareSettingsOnMotionPlateVersionChanged()
        {
            Log.Collect.Debug("PressurePadModel.HardwareSettingsOnMotionPlateVersionChanged(): Updating device and connectivity after sensor plate version changed to: " + _hardwareSettings.MotionPlateVersion);

            // NOTE: Need to update connectivity after version change.
            PressurePadDevice = GetPressurePadDevice();
            // Called explicitly because the setter only reaches UpdateConnectivity (through Bind)
            // when the device instance actually changes; here the status is refreshed even if the
            // same device comes back.
            UpdateConnectivity();
        }
        /// <summary>
        /// Selects the device again whenever the connectivity's device list changes. The setter
        /// ignores the call when the same instance is returned.
        /// </summary>
        private void ConnectivityOnAvailableDevicesChanged(object sender, DevicesChangedEventArgs devicesChangedEventArgs)
        {
            Log.Collect.Debug("PressurePadModel.ConnectivityOnAvailableDevicesChanged(): Available devices changed, updating PressurePadDevice.");
            PressurePadDevice = GetPressurePadDevice();
        }

        /// <summary>
        /// New devices are not selected here. Start picks up whatever configuration is plugged in
        /// at that point.
        /// </summary>
        private void ConnectivityOnNewDevicesAdded(object sender, DevicesChangedEventArgs devicesChangedEventArgs)
        {
            Log.Collect.Debug("PressurePadModel.ConnectivityOnNewDevicesAdded(): Device added, but doing nothing about it. Definition file will be loaded on Start().");
        }
        /// <summary>
        /// Chooses the device by layout. SinglePlate uses GetConfiguredSingleDevice with the
        /// strict-configuration flag. DualPlate resolves both sides but returns only one: the left
        /// device when the active student is IsLinks, otherwise the right one. For example, with no
        /// active student the right-handed device is returned. Any other layout throws
        /// NotSupportedException, which reaches callers such as Start and the connectivity event
        /// handlers.
        /// </summary>
        private IPressurePadDevice GetPressurePadDevice()
        {
            Log.Collect.Debug("PressurePadModel.GetPressurePadDevice(): Getting device for layout: " + _sensorPlateSettings.Layout);

            switch (_sensorPlateSettings.Layout)
            {
                case SensorPlateLayout.SinglePlate:
                    {
                        var singleDevice = GetConfiguredSingleDevice(_sensorPlateSettings.OnlyUseConfiguredDeviceLayouts);
                        return singleDevice;
                    }
                case SensorPlateLayout.DualPlate:
                    {
                        IPressurePadDevice pressureDeviceLeft;
                        IPressurePadDevice pressureDeviceRight;
                        GetConfiguredDualPlateDevices(out pressureDeviceLeft, out pressureDeviceRight);
                        // False when there is no active student, which selects the right-handed
                        // device.
                        var isLinks = _workModel.ActiveStudent != null && _workModel.ActiveStudent.IsLinks;

                        return isLinks
                                   ? pressureDeviceLeft
                                   : pressureDeviceRight;
                    }
                default:
                    throw new NotSupportedException("SensorPlateLayout: " + _sensorPlateSettings.Layout);
            }
        }
        /// <summary>
        /// Resolves the configured left-handed and right-handed devices against the BrisaVo
        /// devices currently available, matched by DeviceId. Either output is null when nothing
        /// matches.
        /// </summary>
        private void GetConfiguredDualPlateDevices(
            out IPressurePadDevice foundLeftHandedDevice, 
            out IPressurePadDevice foundRightHandedDevice)
        {
            foundLeftHandedDevice = null;
            foundRightHandedDevice = null;

            var configuredLeftDevice = _sensorPlateSettings.DualSensorPlate.LeftHandedDevice;
            var configuredRightDevice =_sensorPlateSettings.DualSensorPlate.RightHandedDevice;
            // Read once, so that both lookups and the final log message use the same device type.
            var pressurePadVersion = CurrentPressurePadVersion;
            switch (pressurePadVersion.MeasurementDeviceType)
            {
                case PressurePadDeviceType.BrisaVo:

                    // Attempt to find the devices configured from settings:
                    var foundLeft = configuredLeftDevice != null 
                        ? _connectivity.AvailableBrisaVoDevices.FirstOrDefault(device => device.DeviceId == configuredLeftDevice.DeviceId)
                        : null;

                    var foundRight = configuredRightDevice != null
                        ? _connectivity.AvailableBrisaVoDevices.FirstOrDefault(device => device.DeviceId == configuredRightDevice.DeviceId)
                        : null;

                    // Unless only configured layouts are allowed, a missing configured device
                    // falls back to the first available BrisaVo device. Both sides can then
                    // resolve to the same physical device.
                    if (foundLeft == null && !_sensorPlateSettings.OnlyUseConfiguredDeviceLayouts)
                    {
                        foundLeft = _connectivity.AvailableBrisaVoDevices.FirstOrDefault();
                    }

                    if (foundRight == null && !_sensorPlateSettings.OnlyUseConfiguredDeviceLayouts)
                    {
                        foundRight = _connectivity.AvailableBrisaVoDevices.FirstOrDefault();
                    }

                    // Unwraps the device objects from the available-device entries. A side with no
                    // match stays null.
                    foundLeftHandedDevice = foundLeft != null ? foundLeft.Device : null;
                    foundRightHandedDevice = foundRight != null ? foundRight.Device : null;
                    return;
            }

            // Only BrisaVo supports the dual layout. Any other type leaves both outputs null, so
            // no device is selected.
            Log.Collect.Error("PressurePadModel.GetConfiguredDualPlateDevices(): Dual plate layout not supported for PressurePadDeviceType: " + pressurePadVersion.MeasurementDeviceType);
        }

        /// <summary>
        /// In strict mode a configured device is required, and its SensorPlateVersion must equal
        /// the current MotionPlateVersion, before connectivity is even consulted. For example, a
        /// device configured for version 4 with hardware set to version 5 gives null. After that
        /// the device type decides. Only BrisaVo matches on DeviceId; the other types ignore the
        /// configured device.
        /// </summary>
        private IPressurePadDevice GetConfiguredSingleDevice(bool onlyUseConfiguredDeviceLayouts)
        {
            var configuredSingleDevice = _sensorPlateSettings.SingleSensorPlate.Device;
            if (onlyUseConfiguredDeviceLayouts)
            {
                if (configuredSingleDevice == null 
                    || configuredSingleDevice.SensorPlateVersion != _hardwareSettings.MotionPlateVersion)
                {
                    return null;
                }
            }

            var pressurePadVersion = CurrentPressurePadVersion;
            switch (pressurePadVersion.MeasurementDeviceType)
            {
                case PressurePadDeviceType.BrisaVo:
                    // In non-strict mode the first available BrisaVo device is taken regardless
                    // of configuration.
                    var foundDevice = !onlyUseConfiguredDeviceLayouts
                        ? _connectivity.AvailableBrisaVoDevices.FirstOrDefault()
                        : _connectivity.AvailableBrisaVoDevices.FirstOrDefault(device => device.DeviceId == configuredSingleDevice.DeviceId);
                    if (foundDevice == null)
                    {
                        return null;
                    }

                    // BrisaVo2 definition file handling happens in connectivity.
                    return foundDevice.Device;

                // Tactilus and Zebris depend only on the connectivity's availability flag and do
                // no matching against configuration.
                case PressurePadDeviceType.Tactilus:
                    if (!_connectivity.IsTactilusDeviceAvailable)
                    {
                        return null;
                    }

                    return _connectivity.GetTactilusDevice(pressurePadVersion);

                case PressurePadDeviceType.Zebris:
                    if (!_connectivity.IsZebrisDeviceAvailable)
                    {
                        return null;
                    }

                    return _connectivity.GetZebrisDevice(pressurePadVersion);

                // The mock device types are returned without any availability check.
                case PressurePadDeviceType.BrisaVoThreadedMockMp4:
                    return _connectivity.GetTestDeviceMp4();

                case PressurePadDeviceType.BrisaVoThreadedMockMp5:
                    return _connectivity.GetTestDeviceMp5();
                default:
                    // Unknown device types throw, and the exception reaches the caller of
                    // GetPressurePadDevice.
                    throw new NotSupportedException("PressurePadDeviceType: " + pressurePadVersion.MeasurementDeviceType);
            }
        }

        /// <summary>
        /// Runs for each batch that the worker delivers. The multipliers change the samples in
        /// place before subscribers see them. Any exception, from the multipliers or from
        /// subscribers of RaiseDataReceived, is logged and not rethrown, so it never reaches the
        /// worker.
        /// </summary>
        private void WorkerDataReceived(IList<IPressureSample> frames)
        {
            try
            {
                if (_debugSettings.PressurePadMultiplierSettings.UsePressurePadMultipliers)
                {
                    ApplyPressurePadMultipliers(frames);
                }

                RaiseDataReceived(frames);
            }
            catch (Exception ex)
            {
                Log.Collect.Error("PressurePadModel.WorkerDataReceived(): " + ex);
            }
        }
        /// <summary>
        /// Scales every cell value by a factor from MathUtils.Lerp. The inputs are the cell's
        /// distance from the pad centre, the centre-area radius in cells, half the smaller internal
        /// pad dimension, and the centre and edge multipliers for that pad side. Values are
        /// overwritten in place, so applying the method twice to the same samples compounds the
        /// scaling. An empty or null list returns right away.
        /// </summary>
        private void ApplyPressurePadMultipliers(IList<IPressureSample> samples)
        {
            if (samples.IsNullOrEmpty())
            {
                return;
            }

            var genericSpecification = CurrentPressurePadVersion.GenericLayout;
            var pressurePadMultiplierSettings = _debugSettings.PressurePadMultiplierSettings;

            var centerRadius = SIDistance.FromCentimeters(pressurePadMultiplierSettings.CenterAreaRadiusCentimeters);

            // Converts the centre radius to a count of cells using the first sample's X spacing
            // for the whole batch. For example, a 3 cm radius with 1 cm spacing gives 3. A zero
            // spacing makes the quotient infinite, and Convert.ToInt16 then throws an
            // OverflowException, which WorkerDataReceived logs.
            var cellCount = Convert.ToInt16(centerRadius.Meters / samples.First().CellSpacing.X.Meters);

            // Integer division. For example, 48 internal rows and 32 internal columns give 16.
            var minimumPadDimension = Math.Min(genericSpecification.InternalPadRows, genericSpecification.InternalPadColumns) / 2;

            // Despite its name, this holds the row index of the pad centre, for example 24 for 48
            // rows. rN below holds the centre column.
            var cNeutral = genericSpecification.InternalPadRows / 2;

            foreach (var sample in samples)
            {
                for (var r = 0; r < sample.Rows; r++)
                {
                    for (var c = 0; c < sample.Columns; c++)
                    {
                        bool isLeftPadOrSinglePad;
                        int rN;

                        switch (genericSpecification.LayoutType)
                        {
                            // A single full pad uses the left or single multipliers for every
                            // cell. The centre column comes from the generic Columns value, not
                            // from InternalPadColumns.
                            case InternalPadLayoutType.FullPadOneHardware:
                                isLeftPadOrSinglePad = true;
                                rN = genericSpecification.Columns / 2;
                                break;
                            // Cells in the left half of the sample's columns belong to the left
                            // pad. The right pad's centre is 1.5 times InternalPadColumns. For
                            // example, 32 columns give centres 16 and 48. With 31 columns, 46.5
                            // rounds to even and gives 46.
                            case InternalPadLayoutType.HalfPads:
                                isLeftPadOrSinglePad = c < (sample.Columns / 2);
                                rN = isLeftPadOrSinglePad
                                    ? genericSpecification.InternalPadColumns / 2
                                    : Convert.ToInt16(1.5 * genericSpecification.InternalPadColumns);
                                break;
                            default:
                                throw new NotSupportedException(
                                    "InternalPadLayoutType not implemented: " + genericSpecification.LayoutType);
                        }

                        var cN = c - rN;
                        var rM = r - cNeutral;
                        // Euclidean distance in cells. For example, r=30 and c=20 with centre row
                        // 24 and centre column 16 give cN=4, rM=6 and d≈7.21.
                        var d = Math.Sqrt((cN * cN) + (rM * rM));
                        var centerMultiplier = isLeftPadOrSinglePad
                            ? pressurePadMultiplierSettings.LeftOrSinglePadCenterMultiplier
                            : pressurePadMultiplierSettings.RightPadCenterMultiplier;
                        var edgeMultiplier = isLeftPadOrSinglePad
                            ? pressurePadMultiplierSettings.LeftOrSinglePadEdgeMultiplier
                            : pressurePadMultiplierSettings.RightPadEdgeMultiplier;

                        var lerp = MathUtils.Lerp(d, cellCount, minimumPadDimension, centerMultiplier, edgeMultiplier);
                        var vOrig = sample.Data[r, c];
                        // Convert.ToInt32 rounds the scaled value to the nearest integer, with
                        // halves going to the even neighbour, before it replaces the raw reading.
                        var vNew = Convert.ToInt32(lerp * vOrig);
                        sample.Data[r, c] = vNew;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the worker's schedule and reads the field directly, so a device switch takes
        /// effect on the next read. It returns null while no device is selected.
        /// </summary>
        private IList<IPressureSample> ReadFromDevice()
        {
            return _pressurePadDevice != null ? _pressurePadDevice.Read() : null;
        }

        private void StopDevice()
        {
            if (_pressurePadDevice != null)
            {
                _pressurePadDevice.Stop();
            }
        }

        private void StartDevice()
        {
            if (_pressurePadDevice != null)
            {
                _pressurePadDevice.Start();
            }
        }

        /// <summary>
        /// Pushes the stored enabled setting into the base class's IsEnabled, both at construction
        /// and on each later change.
        /// </summary>
        private void SettingsEnabledChanged(bool doEnable)
        {
            IsEnabled = doEnable;
        }

        #region Initialization

        /// <summary>
        /// Returns false without touching the device when the model is disabled or when any of the
        /// driver, library or connection checks fails. Only a missing driver or library shows the
        /// dialog; a disconnected plate is only logged. Exceptions from Initialize are logged, and
        /// the result is whatever IsInitialized reports afterwards.
        /// </summary>
        private bool Init(IPressurePadDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // let's try if we are enabled:
            if (!IsEnabled)
            {
                return false;
            }

            try
            {
                var isDriverInstalled = device.IsDriverInstalled;
                var isLibraryInstalled = device.IsLibraryInstalled;
                var isDeviceConnected = device.IsDeviceConnected;

                // For example, a connected plate with no driver logs "Driver (error), library
                // (OK), connection (OK)" and also shows the dialog.
                if (!isDriverInstalled || !isLibraryInstalled || !isDeviceConnected)
                {
                    var message =
                        String.Format("Initialization failed. Driver ({0}), library ({1}), connection ({2}).",
                                      BoolToOkError(isDriverInstalled), BoolToOkError(isLibraryInstalled),
                                      BoolToOkError(isDeviceConnected));
                    Log.Collect.WarnFormat("PressurePadModel.Init(): " + message);
                    if (!isDriverInstalled || !isLibraryInstalled)
                    {
                        Messenger.Default.Send(new TelnoRenDialogMessage("Not installed",
                            "The stance sensor is not properly installed. Please refer to your installation guide in order to set up the device correct.",
                            MessageBoxButton.OK, TelnoRenDialogsEnum.DialogError));
                    }

                    // This error may happen if not installed or the Plate is not connected.
                    return false;
                }

                device.Initialize();
                Log.Collect.Info("PressurePadModel.Init(): Initialized.");
            }
            catch (Exception ex)
            {
                Log.Collect.Error("PressurePadModel.Init(): Error: " + ex);
            }

            // Checked even after an exception, so a device that became initialized before throwing
            // still counts as a success.
            return device.IsInitialized;
        }

        private string BoolToOkError(bool value)
        {
            return value ? "OK" : "error";
        }
        #endregion

        #region Private functions

        private void Device_StateChanged(PPDeviceState padEvent)
        {
        }

        /// <summary>
        /// Subscribes only to events the device supports. The final call runs even for a null
        /// device, so the connectivity status is refreshed after every switch, including a switch
        /// to no device at all.
        /// </summary>
        private void Bind(IPressurePadDevice device)
        {
            if (device != null)
            {
                Log.Collect.DebugFormat("PressurePadModel.Bind(): Binding to {0} device on address '{1}'.",
                                        device.DeviceType, device.DeviceAddress);

                device.StateChanged += Device_StateChanged;

                if (device.IsDeviceConnectedEventSupported)
                {
                    device.IsDeviceConnectedChanged += Device_IsDeviceConnectedChanged;
                }
            }
            Device_IsDeviceConnectedChanged(this, null);
        }

        /// <summary>
        /// The log names the type of the currently selected device, which is Unknown when none is
        /// selected, not the sender.
        /// </summary>
        private void Device_IsDeviceConnectedChanged(object sender, EventArgs e)
        {
            Log.Collect.DebugFormat("PressurePadModel.Device_IsDeviceConnectedChanged(): {0} connected changed.", PressurePadDeviceType.ToString());
            UpdateConnectivity();
        }
        /// <summary>
        /// Must remove exactly the handlers that Bind added. Otherwise a replaced device would keep
        /// triggering UpdateConnectivity on this model.
        /// </summary>
        private void Unbind(IPressurePadDevice device)
        {
            if (device != null)
            {
                Log.Collect.DebugFormat("PressurePadModel.Unbind(): Unbinding from {0} device on address '{1}'.",
                                        device.DeviceType, device.DeviceAddress);

                device.StateChanged -= Device_StateChanged;

                if (device.IsDeviceConnectedEventSupported)
                {
                    device.IsDeviceConnectedChanged -= Device_IsDeviceConnectedChanged;
                }
            }
        }
        #endregion

        #region IWatchdog interface

        /// <summary>
        /// Lets the base class know whether connectivity polling is currently wanted. The value
        /// comes from SetConnectivityPolling.
        /// </summary>
        protected override bool RequiresConnectivityPolling
        {
            get { return _isPolling; }
        }

        public void SetConnectivityPolling(bool enabled)
        {
            _isPolling = enabled;
        }
        #endregion

        public override DeviceType DeviceType
        {
            get { return DeviceType.StanceSensor; }
        }
        #region Application startup/shutdown, watchdog functionality

        /// <summary>
        /// The worker is disposed first, so that no further ReadFromDevice calls happen. Setting
        /// the device to null unbinds it and raises PressurePadDeviceChanged with null. The device
        /// object itself is not disposed by this setter.
        /// </summary>
        public override void Dispose()
        {
            Log.Collect.Debug("PressurePadModel.Dispose(): Disposing..");

            DisposeUtils.Dispose(ref _worker);
            PressurePadDevice = null;
            
            Log.Collect.Debug("PressurePadModel.Dispose(): Disposed.");
        }
        /// <summary>
        /// Enabling and disabling always succeed; the enabled state is otherwise driven by the
        /// settings.
        /// </summary>
        protected override bool TryEnable(bool doEnable)
        {
            return true;
        }

        /// <summary>
        /// Connectivity is polled for the current version first, and then the method reports true
        /// only when a device is selected and says it is connected. It does not select a device
        /// again; that happens through the connectivity events.
        /// </summary>
        protected override bool CheckConnectivity()
        {
            _connectivity.PollConnectivityForPressurePadVersion(CurrentPressurePadVersion);
            return PressurePadDevice != null && PressurePadDevice.IsDeviceConnected;
        }
        #endregion

        private void RaisePressurePadDeviceChanged()
        {
            var handler = PressurePadDeviceChanged;
            if (handler != null) handler(this, new PressurePadDeviceChangedEventArgs(PressurePadDevice));
        }

        /// <summary>
        /// The getter always returns the stored setting. The setter also passes the value to the
        /// current device, if there is one. A device selected later does not receive it from here.
        /// </summary>
        public bool IsDefinitionFileEnabled
        {
            get { return _ppSettings.UseCalibration; }
            set
            {
                _ppSettings.UseCalibration = value;
                if (_pressurePadDevice != null)
                {
                    _pressurePadDevice.IsDefinitionFileEnabled = value;
                }
            }
        }

        /// <summary>
        /// Setting the value has no effect, not even on the stored setting, unless the current
        /// device is a BrisaVoDevice2. True reads the installed definition file as a zip archive
        /// and loads its transformation; false unloads the definition file.
        /// </summary>
        public bool UseInstalledTransformation
        {
            get { return _ppSettings.UseInstalledTransformation; }
            set
            {
                var measX2 = _pressurePadDevice as BrisaVoDevice2;
                if (measX2 == null)
                {
                    return;
                }

                _ppSettings.UseInstalledTransformation = value;
                if (value)
                {
                    // The archive is disposed as soon as LoadTransformation returns, so the
                    // transformation has to be read completely within that call.
                    var installedDefinitionFile = measX2.GetInstalledDefinitionFileInfo(ApplicationPaths.HardwareCalibrationDirectory);
                    using (var zipfile = ZipFile.Read(installedDefinitionFile.FullName))
                    {
                        measX2.LoadTransformation(zipfile);
                    }
                }
                else
                {
                    measX2.UnloadDefinitionFile();
                }
            }
        }

        #region IWorker Members
        /// <summary>
        /// The order is: guards, selecting the device again, initialization if needed, loading the
        /// definition file if needed, starting the device, then the worker. Only after that are
        /// _isMeasuring set and RaiseStarted called. Every early return leaves _isMeasuring false
        /// and raises nothing.
        /// </summary>
        public override void Start()
        {
            Log.Collect.Debug("PressurePadModel.Start().");
            if (_isMeasuring)
            {
                Log.Collect.Warn("PressurePadModel.Start(): Ignoring, already measuring. Possible BUG.");
                return;
            }

            if (!IsEnabled)
            {
                Log.Collect.Error("PressurePadModel.Start(): It is not allowed to call Start() when IsEnabled is false.");
                return;
            }

            // NOTE: This is to handle the specified configuration getting plugged in after application launch.
            PressurePadDevice = GetPressurePadDevice();

            if (PressurePadDevice == null)
            {
                Log.Collect.ErrorFormat(
                    "PressurePadModel.Start(): Can't start, no valid device available.\nLayout: {0}\nAvailable device count: {1}\nOnlyUseConfiguredDeviceLayouts: {2}",
                    _sensorPlateSettings.Layout, 
                    _connectivity.AvailableDevices.Count,
                    _sensorPlateSettings.OnlyUseConfiguredDeviceLayouts);
             
                return;
            }

            if (!PressurePadDevice.IsInitialized)
            {
                Log.Collect.Info("PressurePadModel.Start(): Initializing device.");
                if (!Init(PressurePadDevice))
                {
                    Log.Collect.Error("PressurePadModel.Start(): Can't start device, initialization failed.");
                    return;
                }
            }

            // The load result is not checked, so measurement starts even when loading fails. Only
            // a definition file that is already loaded is skipped.
            if (PressurePadDevice.IsDefinitionFileSupported)
            {
                if (!PressurePadDevice.IsDefinitionFileLoaded)
                {
                    Log.Collect.Info("PressurePadModel.Start(): Loading device definition file.");
                    LoadInstalledDefinitionFile(PressurePadDevice);
                }
            }

            // The device is started before the worker begins calling ReadFromDevice.
            StartDevice();
            if (_worker != null)
            {
                _worker.Start();
            }
            _isMeasuring = true;
            RaiseStarted();
        }

        /// <summary>
        /// Stop does nothing when no measurement is running, so repeated calls have no effect. If
        /// IsEnabled became false during a measurement, Stop returns early and _isMeasuring stays
        /// true.
        /// </summary>
        public override void Stop()
        {
            Log.Collect.Debug("PressurePadModel.Stop().");

            // Stop is a no-op when no measurement is running, so repeated calls are harmless.
            if (!_isMeasuring)
            {
                return;
            }

            if (!IsEnabled)
            {
                Log.Collect.Error("PressurePadModel.Stop(): It is not allowed to call Start() when IsEnabled is false.");
                return;
            }
            // The device is stopped before the worker, which is the reverse of the start order.
            StopDevice();
            if (_worker != null)
            {
                _worker.Stop();
            }

            _isMeasuring = false;
            RaiseStopped();
        }
        /// <summary>
        /// Exposes the same instance as PressurePadDevice, possibly null, to the base class.
        /// </summary>
        public override IDataDevice DataDevice
        {
            get { return _pressurePadDevice; }
        }

        /// <summary>
        /// Assigning the same reference does nothing. Otherwise the old device is unbound, the new
        /// one is bound (Bind also runs for null) and the change event is raised. The setter does
        /// not stop or dispose the old device, and it does not end a running measurement.
        /// </summary>
        public IPressurePadDevice PressurePadDevice
        {
            get { return _pressurePadDevice; }
            private set
            {
                if (_pressurePadDevice == value)
                {
                    return;
                }

                if (_pressurePadDevice != null)
                {
                    Unbind(_pressurePadDevice);
                }
                _pressurePadDevice = value;

                Bind(_pressurePadDevice);

                RaisePressurePadDeviceChanged();
            }
        }

        private static void DestroyDevice(IPressurePadDevice device)
        {
            if (device != null)
                device.Dispose();
        }
        public IPressurePadConnectivity Connectivity
        {
            get { return _connectivity; }
        }
        /// <summary>
        /// Unknown while no device is selected; otherwise the device's own type.
        /// </summary>
        public PressurePadDeviceType PressurePadDeviceType
        {
            get
            {
                if (PressurePadDevice == null)
                {
                    return PressurePadDeviceType.Unknown;
                }
                return PressurePadDevice.DeviceType;
            }
        }
        #endregion

        public void Kick()
        {
        }
        #region Definition Files

        /// <summary>
        /// Checks the recorded file's Exists on each call, so this is true only when a load
        /// recorded a file and that file is present.
        /// </summary>
        public bool IsDefinitionFileInstalled
        {
            get { return DefinitionFile != null && DefinitionFile.InstalledFile != null && DefinitionFile.InstalledFile.Exists;  }
        }
        /// <summary>
        /// A null device records NoDevice in DefinitionFile and returns it. An unsupported device
        /// returns NotSupported and leaves DefinitionFile unchanged. Otherwise the device loads the
        /// file from the calibration directory, and the result and the file are recorded, which
        /// raises DefinitionFileChanged.
        /// </summary>
        public LoadDefinitionFileResult LoadInstalledDefinitionFile(IPressurePadDevice device)
        {
            Log.Collect.Debug("PressurePadModel.LoadInstalledDefinitionFile(): Loading installed definition files.");
            if (device == null)
            {
                Log.Collect.Warn("PressurePadModel.LoadInstalledDefinitionFile(): Device was null.");
                DefinitionFile = new DefinitionFileInfo(LoadDefinitionFileResult.NoDevice, null);
                return DefinitionFile.LoadResult;
            }
            if (!device.IsDefinitionFileSupported)
            {
                Log.Collect.InfoFormat("PressurePadModel.LoadInstalledDefinitionFile(): Definition file not supported for device '{0}'.", device.Name);
                return LoadDefinitionFileResult.NotSupported;
            }
            var definitionFile = GetInstalledDefinitionFileInfo(device);
            var result = device.LoadDefinitionFile(definitionFile);

            if (result == LoadDefinitionFileResult.Loaded)
            {
                Log.Collect.Info("PressurePadModel.LoadInstalledDefinitionFile(): Successfully loaded definition file.");
                Log.Collect.Debug("PressurePadModel.LoadInstalledDefinitionFile(): Definition file: " + definitionFile.FullName);
            }
            else
            {
                Log.Collect.Warn("PressurePadModel.LoadInstalledDefinitionFile(): Could not load definition file.");
            }

            // The result is recorded even when loading fails, so subscribers see the failed result
            // together with the file path.
            DefinitionFile = new DefinitionFileInfo(result, definitionFile);
            return DefinitionFile.LoadResult;
        }

        public DefinitionFileInfo DefinitionFile
        {
            get { return _definitionFile; }
            set
            {
                _definitionFile = value;
                RaiseDefinitionFileChanged(value);
            }
        }
        /// <summary>
        /// The file path comes from the device, based on the hardware calibration directory, so the
        /// device passed in must not be null.
        /// </summary>
        public FileInfo GetInstalledDefinitionFileInfo(IPressurePadDevice device)
        {
            return device.GetInstalledDefinitionFileInfo(ApplicationPaths.HardwareCalibrationDirectory);
        }

        private void RaiseDefinitionFileChanged(DefinitionFileInfo definitionFileInfo)
        {
            var handler = DefinitionFileChanged;
            if (handler != null)
            {
                handler.Invoke(definitionFileInfo);
            }
        }

        /// <summary>
        /// Returns false when no installed file has been recorded. Otherwise it deletes the file if
        /// it exists and unloads the definition from the current device. DefinitionFile itself is
        /// not replaced, so it still refers to the removed file. Any exception is logged and gives
        /// false.
        /// </summary>
        public bool UninstallDefinitionFile()
        {
            try
            {
                if (DefinitionFile == null || DefinitionFile.InstalledFile == null)
                {
                    return false;
                }
                var definitionFile = DefinitionFile.InstalledFile;
                if (definitionFile.Exists)
                {
                    definitionFile.Delete();
                    Log.Collect.Info("PressurePadModel.UninstallDefinitionFile(): Deleted definition file.");
                }
                _pressurePadDevice.UnloadDefinitionFile();

                return true;
            }
            catch (Exception ex)
            {
                Log.Collect.Error("PressurePadModel.UninstallDefinitionFile(): " + ex);
                return false;
            }
        }
        /// <summary>
        /// The destination is taken from the current device's definition-file path. The new file is
        /// only copied, not loaded into the device. Start loads it only when the device reports
        /// that no definition file is loaded. Unexpected exceptions give UnknownError, which
        /// carries no file.
        /// </summary>
        public InstallDefinitionFileResult InstallDefinitionFile(FileInfo definitionFile)
        {
            Log.Collect.Info("PressurePadModel.InstallDefinitionFile(): Installing definition file: " + definitionFile);
            if (definitionFile == null)
                throw new ArgumentNullException("definitionFile");

            try
            {
                var installedDefinitionFile = GetInstalledDefinitionFileInfo(_pressurePadDevice);

                if (!definitionFile.Exists)
                {
                    var result = new InstallDefinitionFileResult(
                        InstallDefinitionFileResultType.SourceFileDoesNotExist,
                        installedDefinitionFile);

                    RaiseErrorInstallingDefinitionFile(result);
                    return result;
                }

                // Delete the old...
                try
                {
                    // The old file is deleted first, so a failed delete is reported as
                    // DestinationFileAlreadyExists and kept apart from copy failures.
                    if (installedDefinitionFile.Exists)
                    {
                        installedDefinitionFile.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error("PressurePadModel.InstallDefinitionFile(): Error deleting existing definition file: " + ex);
                    var result = new InstallDefinitionFileResult(
                        InstallDefinitionFileResultType.DestinationFileAlreadyExists,
                        installedDefinitionFile);
                    RaiseErrorInstallingDefinitionFile(result);
                    return result;
                }

                try
                {
                    // Create the directory if it doesnt exist.
                    if (!installedDefinitionFile.Directory.Exists)
                        installedDefinitionFile.Directory.Create();

                    // Overwriting is allowed, in case a file reappeared at the destination after
                    // the delete.
                    definitionFile.CopyTo(installedDefinitionFile.FullName, true);
                }
                catch (Exception ex)
                {
                    Log.Collect.Error("PressurePadModel.InstallDefinitionFile(): Error copying definition file: " + ex);
                    var result = new InstallDefinitionFileResult(
                        InstallDefinitionFileResultType.ErrorCopyingFile,
                        installedDefinitionFile);
                    return result;
                }

                Log.Collect.Info("PressurePadModel.InstallDefinitionFile(): Installation was successful.");
                return new InstallDefinitionFileResult(InstallDefinitionFileResultType.Success, installedDefinitionFile);
            }
            catch (Exception ex)
            {
                Log.Collect.Error("PressurePadModel.InstallDefinitionFile(): Unknown error saving definition file: " + ex);
                return new InstallDefinitionFileResult(InstallDefinitionFileResultType.UnknownError);
            }
        }

        private void RaiseErrorInstallingDefinitionFile(InstallDefinitionFileResult result)
        {
            var handler = ErrorInstallingDefinitionFile;
            if (handler != null)
            {
                handler(this, new ErrorInstallingDefinitionFileEventArgs(result));
            }
        }
        #endregion

        #region IProgramLayerModel members
        /// <summary>
        /// Connectivity is polled for the current version before GetPressurePadDevice reads its
        /// device lists and availability flags. The device chosen here is bound and announced like
        /// any other switch.
        /// </summary>
        public override void OnApplicationStartup()
        {
            if (_connectivity != null)
            {
                _connectivity.PollConnectivityForPressurePadVersion(CurrentPressurePadVersion);
            }

            PressurePadDevice = GetPressurePadDevice();
            return;
        }
        #endregion

        public override void OnApplicationExiting()
        {
        }
    }
}
