/*
 * Watches a Windows device model for USB devices whose friendly name or description contains the
 * zebris FDM marker, ignoring case. Only those devices' add and remove notifications are
 * re-raised, as DeviceAdded and DeviceRemoved with null event data. Listening can be switched on
 * and off at runtime. GetIsDeviceConnected answers from the model's current list of USB
 * controllers.
 */
using System;
using System.Linq;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
  public class ZebrisConnectivity : IZebrisConnectivity
  {
    public event EventHandler DeviceAdded;
    public event EventHandler DeviceRemoved;

    private const string PartOfUsbDeviceName = "zebris FDM";

    public ZebrisConnectivity(IWindowsDeviceModel windowsDeviceModel, bool listenForDeviceChanges)
    {
      _windowsDeviceModel = windowsDeviceModel;

      // Going through the setter subscribes to the model's events when the value is true. With
      // false nothing happens, since the field already starts false.
      IsListeningForChanges = listenForDeviceChanges;
    }

    public bool IsListeningForChanges
    {
      get { return _isListeningForChanges; }
      set
      {
        // The equality guard stops handlers from being attached twice, or detached when they were
        // never attached.
        if (_isListeningForChanges == value)
          return;
        _isListeningForChanges = value;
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

    public bool GetIsDeviceConnected()
    {
      var usbControllers = _windowsDeviceModel.MonitoredDevicesByType.UsbControllers;
      return usbControllers.Any(IsZebrisDevice);
    }

    private void WindowsDeviceModelOnUsbDeviceAdded(object sender, DeviceChangedEventArgs args)
    {
      if (!IsZebrisDevice(args.Device))
        return;
      
      var handler = DeviceAdded;
      if (handler != null)
        handler(this, null);
    }

    private void WindowsDeviceModelOnUsbDeviceRemoved(object sender, DeviceChangedEventArgs args)
    {
      if (!IsZebrisDevice(args.Device))
        return;

      var handler = DeviceRemoved;
      if (handler != null)
        handler(this, null);
    }

    private bool IsZebrisDevice(DeviceInfo device)
    {
      // Matching is a case-insensitive substring test, so the marker counts in any casing and
      // anywhere in the name.
      string name = device.FriendlyNameOrDescription.ToLowerInvariant();
      return name.Contains(PartOfUsbDeviceName.ToLowerInvariant());
    }

    private readonly IWindowsDeviceModel _windowsDeviceModel;
    private bool _isListeningForChanges;
  }
}
