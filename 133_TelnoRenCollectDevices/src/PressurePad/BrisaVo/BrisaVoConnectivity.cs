/*
 * Tracks pressure-pad devices that appear as virtual COM ports. A device counts as one when its
 * friendly name or description contains "WizData", compared case-insensitively. USB add and remove
 * notifications from the Windows device model pass this filter before being raised again as
 * virtual COM port events. Each raised event carries the COM port name taken from the device's
 * friendly name. The same filter and extraction also produce the list of port names currently
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{

    public class BrisaVoConnectivity : IBrisaVoConnectivity
    {
        private const string PartOfUsbDeviceName = "WizData";

        private readonly IWindowsDeviceModel _windowsDeviceModel;
        private bool _isListeningForChanges;

        public event VirtualComPortDeviceChangedEventHandler DeviceAdded;

        public event VirtualComPortDeviceChangedEventHandler DeviceRemoved;

        public BrisaVoConnectivity(IWindowsDeviceModel windowsDeviceModel, bool listenForDeviceChanges)
        {
            _windowsDeviceModel = windowsDeviceModel;
            // Going through the property means the constructor subscribes to the device model when
            // listening is requested.
            IsListeningForChanges = listenForDeviceChanges;
        }

        public bool IsListeningForChanges
        {
            get { return _isListeningForChanges; }
            set
            {
                // The guard keeps the handlers from being attached twice or detached when they
                // were never attached.
                if (_isListeningForChanges == value)
                {
                    return;
                }

                _isListeningForChanges = value;

                // With a null device model, only the flag changes and no events are ever raised.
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

        private void WindowsDeviceModelOnUsbDeviceAdded(object sender, DeviceChangedEventArgs args)
        {
            if (!IsBrisaVoDevice(args.Device))
            {
                return;
            }

            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var handler = DeviceAdded;
            if (handler != null)
            {
                handler(this, ToVirtualComPortEventArgs(args));
            }
        }

        private void WindowsDeviceModelOnUsbDeviceRemoved(object sender, DeviceChangedEventArgs args)
        {
            if (!IsBrisaVoDevice(args.Device))
            {
                return;
            }

            var handler = DeviceRemoved;
            if (handler != null)
            {
                handler(this, ToVirtualComPortEventArgs(args));
            }
        }

        private static VirtualComPortDeviceChangedEventArgs ToVirtualComPortEventArgs(DeviceChangedEventArgs args)
        {
            var virtualComPortDevice = new VirtualComPortDeviceInfo(args.Device, ExtractComPortFromDeviceFriendlyName(args.Device));
            return new VirtualComPortDeviceChangedEventArgs(virtualComPortDevice);
        }

        public IList<string> GetAvailableDeviceComPortNames()
        {
            // Dereferences the device model without a null check, so this call needs a non-null
            // model even when listening is off.
            var availableBrisaVoDevices = _windowsDeviceModel.MonitoredDevicesByType.Ports
                .Where(IsBrisaVoDevice);

            // A listed device whose FriendlyName has no trailing port in parentheses contributes a
            // null entry.
            return availableBrisaVoDevices
                .Select(ExtractComPortFromDeviceFriendlyName)
                .ToList();
        }

        private static bool IsBrisaVoDevice(DeviceInfo device)
        {
            var friendlyNameLowerCase = device.FriendlyNameOrDescription.ToLowerInvariant();
            return friendlyNameLowerCase.Contains(PartOfUsbDeviceName.ToLowerInvariant());
        }

        protected static string ExtractComPortFromDeviceFriendlyName(DeviceInfo device)
        {
            // The lazy prefix, one space, "(COM" plus digits and the end anchor must all match.
            // For example, "WizData Sensor (COM12)" gives "COM12", while a trailing space or a
            // name without parentheses returns null.
            var comPortPattern = new Regex(@"^(.*?) \((COM\d+)\)$");
            var match = comPortPattern.Match(device.FriendlyName);
            if (!match.Success)
            {
                return null;
            }
            var comPort = match.Groups[2].Value;
            return comPort;
        }

    }
}
