namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// Provides access to Windows device driver information for any device
/// </summary>
public interface IDeviceDriverInspector
{
    /// <summary>
    /// Gets the driver service name for any device
    /// </summary>
    /// <param name="deviceInstanceId">Device instance ID</param>
    /// <returns>Driver service name or error message</returns>
    string GetDriverServiceName(string deviceInstanceId);
}
