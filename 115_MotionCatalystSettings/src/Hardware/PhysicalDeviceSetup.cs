using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Setup of the physical device.
/// </summary>
public class PhysicalDeviceSetup
{
    /// <summary>
    /// Reflects the setup as far as changes are concerned
    /// </summary>
    public event Action SetupChanged;

    public PhysicalDeviceSetup()
    {
        VerticalDevice = new PhysicalDevice();
        HorizontalDevice = new PhysicalDevice();
        // Both devices share one handler, and the changed property name is dropped when it is
        // passed on.
        VerticalDevice.DeviceChanced += MyDeviceChanged;
        HorizontalDevice.DeviceChanced += MyDeviceChanged;
    }

    public PhysicalDevice VerticalDevice;

    public PhysicalDevice HorizontalDevice;

    private void MyDeviceChanged(string property)
    {
        SetupChanged?.Invoke();
    }
}

/// <summary>
/// Device detected.
/// </summary>
public sealed class PhysicalDevice
{
    private string _serialNumber;

    /// <summary>
    /// Reflects the changes made to the device
    /// </summary>
    public event Action<string> DeviceChanced;

    /// <summary>
    /// The field already defaults to null, so the setter returns early and no event is raised.
    /// </summary>
    public PhysicalDevice() { SerialNumber = null; }

    /// <summary>
    /// Serial number of the device.
    /// </summary>
    public string SerialNumber
    {
        get { return _serialNumber; }
        set
        {
            // A repeated value raises no event, so listeners see only real changes.
            if (_serialNumber == value)
            {
                return;
            }

            _serialNumber = value;
            DeviceChanced?.Invoke("SerialNumber");
        }
    }
}
