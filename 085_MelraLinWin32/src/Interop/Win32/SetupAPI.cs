using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using static Vanara.PInvoke.SetupAPI;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// Helpers over the SetupAPI device functions.
/// </summary>
public static class SetupAPI
{
    private const int ERROR_INSUFFICIENT_BUFFER = 122;

    /// <summary>
    /// Reads a string registry property of a device. Throws Win32Exception when the device has no
    /// such property or it cannot be read.
    /// </summary>
    public static string GetStringProperty(HDEVINFO deviceInfoSet, SP_DEVINFO_DATA did, SPDRP property)
    {
        SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref did, property, out _, null, 0, out var size);
        var error = Marshal.GetLastWin32Error();
        if (error != ERROR_INSUFFICIENT_BUFFER)
            throw new Win32Exception(error);

        var buffer = new byte[size];
        if (!SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref did, property, out _, buffer, size, out _))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        return Encoding.Unicode.GetString(buffer).TrimEnd('\0');
    }
}
