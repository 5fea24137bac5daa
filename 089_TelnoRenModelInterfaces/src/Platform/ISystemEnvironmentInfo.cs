namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Provides information about the system environment including hardware, operating system, and runtime details.
/// </summary>
public interface ISystemEnvironmentInfo
{
    /// <summary>
    /// Gets the total physical memory available on the system in bytes
    /// </summary>
    ulong TotalPhysicalMemoryBytes { get; }

    /// <summary>
    /// Gets the currently available physical memory in bytes
    /// </summary>
    ulong AvailablePhysicalMemoryBytes { get; }


    /// <summary>
    /// Generates a comprehensive hardware report as a JSON string
    /// </summary>
    /// <returns>JSON string containing system and hardware information</returns>
    string GenerateHardwareReportJson();
}
