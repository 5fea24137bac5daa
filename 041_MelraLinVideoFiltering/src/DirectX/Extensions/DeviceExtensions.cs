using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.Filtering.DirectX.Extensions;

/// <summary>
/// Extension methods providing validation and assertion methods for SharpDX.Direct3D11.Device.
/// </summary>
public static class DeviceExtensions
{
    /// <summary>
    /// Checks if the device supports the specified format with the required support flags.
    /// </summary>
    /// <param name="device">The device to check format support on</param>
    /// <param name="format">The DXGI format to check support for</param>
    /// <param name="support">The format support capabilities to check</param>
    /// <returns>True if the format supports all specified capabilities, false otherwise</returns>
    public static bool CheckSupportsFormat(
        this Device device,
        Format format,
        params FormatSupport[] support)
    {
        // Queries the device once and requires every requested flag; an empty flag list returns
        // true.
        return device.CheckFormatSupport(format).CheckSupportsFormat(support);
    }

    /// <summary>
    /// Asserts that the device supports the specified format with the required support flags.
    /// Throws an exception if not supported.
    /// </summary>
    /// <param name="device">The device to check format support on</param>
    /// <param name="format">The DXGI format to check support for</param>
    /// <param name="support">The format support capabilities to assert</param>
    /// <exception cref="System.NotSupportedException">Thrown when the format does not support the required capabilities</exception>
    public static void AssertSupportsFormat(
        this Device device,
        Format format,
        params FormatSupport[] support)
    {
        // Throws NotSupportedException naming the first missing flag; an empty flag list passes.
        device.CheckFormatSupport(format).AssertSupportsFormat(support);
    }
}
