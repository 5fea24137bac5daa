/*
 * Tracks which pressure pads are plugged in across three hardware connectivity sources and a set
 * of test devices, and tells listeners when that changes. Bind subscribes to each source's add and
 * remove events and runs a first scan. After that, each source event or
 * PollConnectivityForPressurePadVersion call rescans one source under a single lock. BrisaVo pads
 * are kept as entries in a shared list, matched by COM port and serial number and carrying an
 * available flag, while Zebris and Tactilus are tracked only as two availability flags. Changes go
 * out through four events, and the Get methods hand out device objects from the factory or the
 * test set.
 */
namespace TelnoRen.Collect.Devices.PressurePad
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using TelnoRen.Collect.Devices.PressurePad.BrisaVo;
    using TelnoRen.Collect.Devices.PressurePad.Tactilus;
    using TelnoRen.Collect.Devices.PressurePad.Zebris;
    using TelnoRen.Collect.HardwareVersions;
    using TelnoRen.Collect.Interfaces;
    using TelnoRen.Model.ProgramSettings.Hardware;
    using TelnoRen.Services.Logging;

    public class PressurePadConnectivity : IPressurePadConnectivity
    {
        /// <summary>
        /// Holds BrisaVo entries both online and offline; a disconnect only clears an entry's
        /// available flag, so entries leave this list only when Unbind clears it.
        /// OnBrisaVoDevicesConnected is the only place that adds to it.
        /// </summary>
        private readonly List<PressurePadDeviceInfo> _devices = new List<PressurePadDeviceInfo>();
        /// <summary>
        /// Guards _devices; every public list property and every update path takes it. C# locks are
        /// reentrant, so update methods that already hold it can still read the list properties.
        /// </summary>
        private readonly object _deviceListSync = new object();

        private readonly MotionPlateTestDevices _testDevices;
        private readonly HardwareSettings _hardwareSettings;
        private readonly PressurePadSettings _ppSettings;
        private readonly IBrisaVoConnectivity _brisaVoConnectivity;
        private readonly IZebrisConnectivity _zebrisConnectivity;
        private readonly ITactilusConnectivity _tactilusConnectivity;
        private readonly IPressurePadDeviceFactory _deviceFactory;

        private ZebrisDevice _zebrisDevice;
        private TactilusDevice _tactilusDevice;

        public event EventHandler<DevicesChangedEventArgs> AvailableDevicesChanged;
        public event EventHandler<DevicesChangedEventArgs> NewDevicesAdded;
        public event EventHandler<DevicesChangedEventArgs> DevicesReconnected;
        public event EventHandler<DevicesChangedEventArgs> DevicesRemoved;

        /// <summary>
        /// Set only by UpdateZebrisDeviceList; it has no entry in _devices, so AvailableDevices
        /// never reflects it.
        /// </summary>
        public bool IsZebrisDeviceAvailable { get; private set; }
        public bool IsTactilusDeviceAvailable { get; private set; }

        public PressurePadConnectivity(MotionPlateTestDevices testDevices, PressurePadSettings ppSettings, IBrisaVoConnectivity brisaVoConnectivity, IZebrisConnectivity zebrisConnectivity, ITactilusConnectivity tactilusConnectivity, IPressurePadDeviceFactory deviceFactory, HardwareSettings hardwareSettings)
        {
            _brisaVoConnectivity = brisaVoConnectivity;
            _zebrisConnectivity = zebrisConnectivity;
            _tactilusConnectivity = tactilusConnectivity;
            _deviceFactory = deviceFactory;
            _hardwareSettings = hardwareSettings;
            _testDevices = testDevices;
            _ppSettings = ppSettings;
        }

        /// <summary>
        /// Subscribing before the first scan means a change that happens during the scan is not
        /// lost: its handler waits on the lock until the scan ends and then rescans. The BrisaVo
        /// scan uses the pad version derived from current hardware settings.
        /// </summary>
        public void Bind()
        {
            if (_brisaVoConnectivity != null)
            {
                _brisaVoConnectivity.DeviceAdded += BrisaVoConnectivityOnDeviceAdded;
                _brisaVoConnectivity.DeviceRemoved += BrisaVoConnectivityOnDeviceRemoved;
            }

            if (_zebrisConnectivity != null)
            {
                _zebrisConnectivity.DeviceAdded += ZebrisConnectivityOnDeviceAdded;
                _zebrisConnectivity.DeviceRemoved += ZebrisConnectivityOnDeviceRemoved;
            }

            if (_tactilusConnectivity != null)
            {
                _tactilusConnectivity.DeviceAdded += TactilusConnectivityOnDeviceAdded;
                _tactilusConnectivity.DeviceRemoved += TactilusConnectivityOnDeviceRemoved;
            }

            lock (_deviceListSync)
            {
                UpdateBrisaVoDeviceList(CurrentPressurePadVersion);
                UpdateZebrisDeviceList();
                UpdateTactilusDeviceList();
                UpdateTestDeviceList();
            }
        }

        /// <summary>
        /// Clears the list without raising any event; the Zebris and Tactilus flags keep their last
        /// values.
        /// </summary>
        public void Unbind()
        {
            if (_brisaVoConnectivity != null)
            {
                _brisaVoConnectivity.DeviceAdded -= BrisaVoConnectivityOnDeviceAdded;
                _brisaVoConnectivity.DeviceRemoved -= BrisaVoConnectivityOnDeviceRemoved;
            }

            if (_zebrisConnectivity != null)
            {
                _zebrisConnectivity.DeviceAdded -= ZebrisConnectivityOnDeviceAdded;
                _zebrisConnectivity.DeviceRemoved -= ZebrisConnectivityOnDeviceRemoved;
            }

            if (_tactilusConnectivity != null)
            {
                _tactilusConnectivity.DeviceAdded -= TactilusConnectivityOnDeviceAdded;
                _tactilusConnectivity.DeviceRemoved -= TactilusConnectivityOnDeviceRemoved;
            }

            lock (_deviceListSync)
            {
                _devices.Clear();
            }
        }

        /// <summary>
        /// A stored device whose version number differs from the requested one is disposed and
        /// dropped first. When no stored device remains, one is built by the factory, and null is
        /// returned if there is no factory.
        /// </summary>
        public IPressurePadDevice GetZebrisDevice(PressurePadVersion ppVersion)
        {
            if (_zebrisDevice != null && _zebrisDevice.PressurePadVersion.Version != ppVersion.Version)
            {
                _zebrisDevice.Dispose();
                _zebrisDevice = null;
            }

            IPressurePadDevice device = _zebrisDevice;
            if (device == null)
            {
                if (_deviceFactory == null)
                    return null;
                device = _deviceFactory.CreateZebris(_zebrisConnectivity, ppVersion);
            }

            return device;
        }

        public IPressurePadDevice GetTactilusDevice(PressurePadVersion ppVersion)
        {
            if (_tactilusDevice != null && _tactilusDevice.PressurePadVersion.Version != ppVersion.Version)
            {
                _tactilusDevice.Dispose();
                _tactilusDevice = null;
            }

            IPressurePadDevice device = _tactilusDevice;
            if (device == null)
            {
                if (_deviceFactory == null)
                    return null;
                device = _deviceFactory.CreateTactilus(_tactilusConnectivity, ppVersion);
            }

            return device;
        }

        /// <summary>
        /// SetTake must run before GetPressurePadDevice, since the take chosen there decides which
        /// pad the test set returns. This method and GetTestDeviceMp5 differ only in the take
        /// number.
        /// </summary>
        public IPressurePadDevice GetTestDeviceMp4()
        {
            _testDevices.SetTake(1004, TestTakeSwingType.Practice);
            return _testDevices.GetPressurePadDevice();
        }

        public IPressurePadDevice GetTestDeviceMp5()
        {
            _testDevices.SetTake(1005, TestTakeSwingType.Practice);
            return _testDevices.GetPressurePadDevice();
        }

        /// <summary>
        /// Rescans only the source matching the version's device type; the test types need no scan.
        /// An unknown type throws NotSupportedException, and the lock is released as the exception
        /// leaves the block.
        /// </summary>
        public void PollConnectivityForPressurePadVersion(PressurePadVersion ppVersion)
        {
            lock (_deviceListSync)
            {
                switch (ppVersion.MeasurementDeviceType)
                {
                    case PressurePadDeviceType.TestDevice4:
                    case PressurePadDeviceType.TestDevice5:
                        UpdateTestDeviceList();
                        break;
                    case PressurePadDeviceType.TactilusMP25:
                        UpdateTactilusDeviceList();
                        break;
                    case PressurePadDeviceType.BrisaVoMP25:
                        UpdateBrisaVoDeviceList(ppVersion);
                        break;
                    case PressurePadDeviceType.ZebrisMP25:
                        UpdateZebrisDeviceList();
                        break;
                    default:
                        throw new NotSupportedException("Pressure pad type not known");
                }
            }
        }

        /// <summary>
        /// Each list property returns a new snapshot copied under the lock, so callers can
        /// enumerate it while the list keeps changing.
        /// </summary>
        public ReadOnlyCollection<PressurePadDeviceInfo> AvailableDevices
        {
            get
            {
                lock (_deviceListSync)
                {
                    return _devices.Where(d => d.IsDeviceAvailable).ToList().AsReadOnly();
                }
            }
        }

        public ReadOnlyCollection<PressurePadDeviceInfo> OfflineDevices
        {
            get
            {
                lock (_deviceListSync)
                {
                    return _devices.Where(d => !d.IsDeviceAvailable).ToList().AsReadOnly();
                }
            }
        }

        public ReadOnlyCollection<PressurePadDeviceInfo> AvailableBrisaVoDevices
        {
            get
            {
                lock (_deviceListSync)
                {
                    return _devices
                        .Where(d => d.DeviceType == PressurePadDeviceType.BrisaVoMP25 && d.IsDeviceAvailable)
                        .ToList()
                        .AsReadOnly();
                }
            }
        }

        public ReadOnlyCollection<PressurePadDeviceInfo> OfflineBrisaVoDevices
        {
            get
            {
                lock (_deviceListSync)
                {
                    return _devices
                        .Where(d => d.DeviceType == PressurePadDeviceType.BrisaVoMP25 && !d.IsDeviceAvailable)
                        .ToList()
                        .AsReadOnly();
                }
            }
        }

        private void TactilusConnectivityOnDeviceRemoved(object sender, EventArgs eventArgs)
        {
            lock (_deviceListSync)
            {
                UpdateTactilusDeviceList();
            }
        }

        private void TactilusConnectivityOnDeviceAdded(object sender, EventArgs eventArgs)
        {
            lock (_deviceListSync)
            {
                UpdateTactilusDeviceList();
            }
        }

        private void ZebrisConnectivityOnDeviceRemoved(object sender, EventArgs e)
        {
            lock (_deviceListSync)
            {
                UpdateZebrisDeviceList();
            }
        }

        private void ZebrisConnectivityOnDeviceAdded(object sender, EventArgs eventArgs)
        {
            lock (_deviceListSync)
            {
                UpdateZebrisDeviceList();
            }
        }

        /// <summary>
        /// BrisaVo events carry the single port that changed, so it is wrapped in a one-item array
        /// and handled directly rather than by a full rescan.
        /// </summary>
        private void BrisaVoConnectivityOnDeviceRemoved(object sender, VirtualComPortDeviceChangedEventArgs args)
        {
            lock (_deviceListSync)
            {
                OnBrisaVoDevicesDisconnected(new[] { args.Device.ComPort });
            }
        }

        private void BrisaVoConnectivityOnDeviceAdded(object sender, VirtualComPortDeviceChangedEventArgs args)
        {
            lock (_deviceListSync)
            {
                OnBrisaVoDevicesConnected(new[] { args.Device.ComPort });
            }
        }

        /// <summary>
        /// Read fresh on every use, so it follows changes to the motion plate version in hardware
        /// settings.
        /// </summary>
        private PressurePadVersion CurrentPressurePadVersion
        {
            get { return MotionPlateSpecifications.GetFromVersionNumber(_hardwareSettings.MotionPlateVersion).PressurePad; }
        }

        /// <summary>
        /// Except is set-based and deferred: duplicates drop out and both results are computed only
        /// when enumerated. Example: base {COM3, COM4} and new {COM4, COM5} give added {COM5} and
        /// removed {COM3}.
        /// </summary>
        private static void GetAddedAndRemoved<T>(IEnumerable<T> baseSequence, IEnumerable<T> newSequence, out IEnumerable<T> added, out IEnumerable<T> removed)
        {
            added = newSequence.Except(baseSequence);
            removed = baseSequence.Except(newSequence);
        }

        private void UpdateTestDeviceList()
        {
            // No action necessary
        }

        private void UpdateZebrisDeviceList()
        {
            if (_zebrisConnectivity == null)
                return;

            // The event is raised only on a real change of state, so repeated add or remove
            // notifications with no change stay silent.
            var currentState = IsZebrisDeviceAvailable;
            IsZebrisDeviceAvailable = _zebrisConnectivity.GetIsDeviceConnected();
            if (currentState != IsZebrisDeviceAvailable)
            {
                // The snapshot sent here holds only BrisaVo entries; listeners learn the new
                // Zebris state from IsZebrisDeviceAvailable.
                RaiseAvailableDevicesChanged(AvailableDevices);
            }
        }

        private void UpdateBrisaVoDeviceList(PressurePadVersion ppVersion)
        {
            if (_brisaVoConnectivity == null)
                return;

            // Both lists are compared as plain port-name strings, so any change in a name's
            // spelling or case counts as a different port.
            var availableMexPorts = _brisaVoConnectivity.GetAvailableDeviceComPortNames();

            // The comparison base is the BrisaVo entries currently marked available, keyed by COM
            // port name. Offline entries are left out so a pad that comes back on its old port is
            // reported as added and goes through the reconnect path.
            var currentMexPorts = AvailableBrisaVoDevices.Select(d => d.DeviceAddress).ToList();

            IEnumerable<string> added;
            IEnumerable<string> removed;

            // Connected ports are handled before disconnected ones, so listeners see the add
            // events first when both happen in one scan.
            GetAddedAndRemoved(currentMexPorts, availableMexPorts, out added, out removed);

            if (added.Any())
                OnBrisaVoDevicesConnected(added.ToList());
            if (removed.Any())
                OnBrisaVoDevicesDisconnected(removed.ToList());
        }

        private void UpdateTactilusDeviceList()
        {
            if (_tactilusConnectivity == null)
                return;

            var currentState = IsTactilusDeviceAvailable;
            IsTactilusDeviceAvailable = _tactilusConnectivity.GetIsDeviceConnected();
            if (currentState != IsTactilusDeviceAvailable)
                RaiseAvailableDevicesChanged(AvailableDevices);
        }

        /// <summary>
        /// Entries are matched by port among available BrisaVo entries only. An unmatched port is
        /// logged and skipped, yet AvailableDevicesChanged and DevicesRemoved are still raised,
        /// possibly with an empty removed list.
        /// </summary>
        private void OnBrisaVoDevicesDisconnected(IList<string> removedMexPortNames)
        {
            if (removedMexPortNames.Count == 0)
                return;

            var offlineDevices = new List<PressurePadDeviceInfo>();

            foreach (var portName in removedMexPortNames)
            {
                Log.Collect.InfoFormat("PressurePadConnectivity.OnBrisaVoDevicesDisconnected(): BrisaVo device disconnected from port {0}.", portName);

                var device = AvailableBrisaVoDevices.FirstOrDefault(d => d.DeviceAddress == portName);

                if (device == null)
                {
                    Log.Collect.Error("PressurePadConnectivity.OnBrisaVoDevicesDisconnected(): Bug? Device removed from port that was not in list.");
                    continue;
                }
                // The entry stays in _devices as offline so that a later connect with the same
                // serial number reuses it instead of adding a duplicate.
                device.IsDeviceAvailable = false;
                offlineDevices.Add(device);
            }

            RaiseAvailableDevicesChanged(AvailableDevices);
            RaiseDevicesRemoved(offlineDevices);
        }

        /// <summary>
        /// Each port is opened through the factory to read its serial number, which is the identity
        /// used to tell a new pad from a returning one.
        /// </summary>
        private void OnBrisaVoDevicesConnected(IList<string> addedMexPortNames)
        {
            if (addedMexPortNames.Count == 0)
                return;

            var newDevices = new List<PressurePadDeviceInfo>();
            var reconnectedDevices = new List<PressurePadDeviceInfo>();

            foreach (var mexPort in addedMexPortNames)
            {
                var device = _deviceFactory.CreateBrisaVo(mexPort, _brisaVoConnectivity, _hardwareSettings);
                var serialNumber = device.GetSerialNumber();
                Log.Collect.DebugFormat("PressurePadConnectivity.OnBrisaVoDevicesConnected(): BrisaVo device added on COM port '{0}' with S/N '{1}'.", mexPort, serialNumber);

                // Looks up by serial number, not port: a pad that comes back on a different COM
                // port is still matched to its existing entry. Offline pads of other makes are not
                // searched, only offline BrisaVo ones.
                var existingDevice = AvailableDevices.Concat(OfflineBrisaVoDevices).FirstOrDefault(d => d.DeviceId == serialNumber);

                if (existingDevice != null)
                {
                    // Same port means nothing to update; a different port is pushed into the
                    // existing device object so it talks on the new COM port.
                    if (existingDevice.DeviceAddress == mexPort)
                    {
                        Log.Collect.InfoFormat("PressurePadConnectivity.OnBrisaVoDevicesConnected(): Existing device reconnected on COM port '{0}'.", mexPort);
                    }
                    else
                    {
                        Log.Collect.InfoFormat("PressurePadConnectivity.OnBrisaVoDevicesConnected(): Existing device reconnected and changed COM port from '{0}' to '{1}'.", existingDevice.DeviceAddress, mexPort);
                        existingDevice.Device.SetDeviceAddress(mexPort);
                    }

                    existingDevice.IsDeviceAvailable = true;
                    reconnectedDevices.Add(existingDevice);
                }
                else
                {
                    Log.Collect.InfoFormat("PressurePadConnectivity.OnBrisaVoDevicesConnected(): New device connected on COM port '{0}'.", mexPort);
                    var pressurePadDevice = device;
                    // The serial number becomes the entry's DeviceId and the entry starts out
                    // available, holding the device object just built.
                    var newDevice = new PressurePadDeviceInfo(serialNumber, true, pressurePadDevice);
                    newDevices.Add(newDevice);
                }
            }

            // Entries are added only after the loop, so lookups inside the loop see just the list
            // as it stood before this batch.
            _devices.AddRange(newDevices);

            // AvailableDevicesChanged goes out first with the full available snapshot, then
            // DevicesReconnected, then NewDevicesAdded with just the new entries.
            if (newDevices.Any() || reconnectedDevices.Any())
                RaiseAvailableDevicesChanged(AvailableDevices);

            if (reconnectedDevices.Any())
                RaiseDevicesReconnected(reconnectedDevices);

            if (newDevices.Any())
                RaiseNewDevicesAdded(newDevices);
        }

        /// <summary>
        /// Copying the delegate to a local means a handler that unsubscribes on another thread
        /// between the null check and the call cannot cause a null invoke. All four raise methods
        /// are called while the list lock is held, so handlers run inside it.
        /// </summary>
        private void RaiseAvailableDevicesChanged(IEnumerable<PressurePadDeviceInfo> devices)
        {
            var handlers = AvailableDevicesChanged;
            if (handlers != null)
                handlers(this, new DevicesChangedEventArgs(devices));
        }

        private void RaiseDevicesReconnected(IEnumerable<PressurePadDeviceInfo> devices)
        {
            var handlers = DevicesReconnected;
            if (handlers != null)
                handlers(this, new DevicesChangedEventArgs(devices));
        }

        private void RaiseNewDevicesAdded(IEnumerable<PressurePadDeviceInfo> devices)
        {
            var handlers = NewDevicesAdded;
            if (handlers != null)
                handlers(this, new DevicesChangedEventArgs(devices));
        }

        private void RaiseDevicesRemoved(IEnumerable<PressurePadDeviceInfo> devices)
        {
            var handlers = DevicesRemoved;
            if (handlers != null)
                handlers(this, new DevicesChangedEventArgs(devices));
        }
    }
}
