/*
 * Reports when a USB device whose friendly name or description contains a fixed controller name is
 * plugged in or removed, and whether one is present now. It filters the general USB add and remove
 * events from the Windows device model and raises its own DeviceAdded or DeviceRemoved for matches
 * only, with a null event-args argument. Setting IsListeningForChanges subscribes to or
 * unsubscribes from the model's events, and the constructor applies its flag through that setter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
    public class TactilusConnectivity : ITactilusConnectivity
    {
        #region Declarations
        private const string PartOfUsbDeviceName = "Rada Pressure Sensor Controller";

        private readonly IWindowsDeviceModel _windowsDeviceModel;

        private bool _isListeningForChanges;
        #endregion

        #region Events
        #region DeviceAdded event

        public event System.EventHandler DeviceAdded;

        #endregion

        #region DeviceRemoved event

        public event System.EventHandler DeviceRemoved;

        #endregion

        #endregion

        #region Constructor
        public TactilusConnectivity(IWindowsDeviceModel windowsDeviceModel, bool listenForDeviceChanges)
        {
            _windowsDeviceModel = windowsDeviceModel;

            // Goes through the setter so that passing true subscribes at once; false matches the
            // field's default and does nothing.
            IsListeningForChanges = listenForDeviceChanges;
        }

        #endregion

        #region Public Properties

        public bool IsListeningForChanges
        {
            get { return _isListeningForChanges; }
            set
            {
                // An early return on an unchanged value keeps repeated sets of true from attaching
                // the handlers twice.
                if (_isListeningForChanges == value)
                {
                    return;
                }

                _isListeningForChanges = value;

                // With a null model only the flag is stored.
                if (_windowsDeviceModel != null)
                {
                    if (_isListeningForChanges)
                    {
                        _windowsDeviceModel.UsbDeviceAdded += WindowsDeviceModelOnUsbDeviceAdded;
                        _windowsDeviceModel.UsbDeviceRemoved += WindowsDeviceModelOnUsbDeviceRemoved;
                    }
                    else
                    {
                        _windowsDeviceModel.UsbDeviceAdded -= WindowsDeviceModelOnUsbDeviceAdded;
                        _windowsDeviceModel.UsbDeviceRemoved -= WindowsDeviceModelOnUsbDeviceRemoved;
                    }
                }
            }
        }

        #endregion Public Properties

        #region Private Methods
        private void WindowsDeviceModelOnUsbDeviceAdded(object sender, DeviceChangedEventArgs args)
        {
            if (!IsTactilusDevice(args.Device))
            {
                return;
            }

            // Copying the handler first keeps a subscriber that unsubscribes after the null check
            // from causing a null invocation.
            System.EventHandler handler = DeviceAdded;

            if (handler != null)
            {
                handler.Invoke(this, null);
            }
        }

        private void WindowsDeviceModelOnUsbDeviceRemoved(object sender, DeviceChangedEventArgs args)
        {
            if (!IsTactilusDevice(args.Device))
            {
                return;
            }

            System.EventHandler handler = DeviceRemoved;

            if (handler != null)
            {
                handler.Invoke(this, null);
            }
        }

        public bool GetIsDeviceConnected()
        {
            ReadOnlyCollection<DeviceInfo> usbControllers  = _windowsDeviceModel.MonitoredDevicesByType.UsbControllers;
            // True if any monitored USB controller matches; this dereferences the model, so unlike
            // the setter it needs a non-null one.
            bool isConnected = usbControllers.Any(IsTactilusDevice);

            return isConnected;
        }

        private bool IsTactilusDevice(DeviceInfo device)
        {
            // Lowercasing both sides with the invariant culture makes the substring match ignore
            // case, so "RADA pressure sensor controller" also matches.
            string name = device.FriendlyNameOrDescription.ToLowerInvariant();
            return name.Contains(PartOfUsbDeviceName.ToLowerInvariant());
        }

        #endregion Private Methods
    }
}
