/*
 * Reports machine facts on Windows. The physical memory sizes come from the Win32
 * GlobalMemoryStatusEx call on each read. The hardware report serializes what the
 * HardwareInformation gatherer collects into indented JSON, with the CPU core and cache details
 * removed.
 */
using HardwareInformation;
using Information = HardwareInformation.Information;
using MotionCatalyst.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TelnoRen.Model.Interfaces.Platform;
using Vanara.PInvoke;

namespace TelnoRen.Model.Windows;

public sealed class WindowsSystemEnvironmentInfo : ISystemEnvironmentInfo
{
    /// <inheritdoc />
    public ulong TotalPhysicalMemoryBytes
    {
        get
        {
            var memoryStatus = new Kernel32.MEMORYSTATUSEX();
            // A failed call yields 0 instead of throwing. Each property calls the API on its own,
            // so total and available memory come from two separate snapshots.
            return Kernel32.GlobalMemoryStatusEx(ref memoryStatus)
                       ? memoryStatus.ullTotalPhys
                       : 0;
        }
    }

    /// <inheritdoc />
    public ulong AvailablePhysicalMemoryBytes
    {
        get
        {
            var memoryStatus = new Kernel32.MEMORYSTATUSEX();
            return Kernel32.GlobalMemoryStatusEx(ref memoryStatus)
                       ? memoryStatus.ullAvailPhys
                       : 0;
        }
    }

    public string GenerateHardwareReportJson()
    {
        // Enums are written by name, and the shared resolver drops the CPU core and cache lists.
        var serializerSettings = new JsonSerializerSettings
                                 {
                                     ContractResolver = SkipCpuCoresAndCachesResolver.Instance,
                                     Converters = { new StringEnumConverter() },
                                     Formatting = Formatting.Indented
                                 };
        Log.Model.Debug("Attempting to gather machine information for hardware report");
        // Gathering runs synchronously on the calling thread before serialization.
        var machineInformation = MachineInformationGatherer.GatherInformation();
        return JsonConvert.SerializeObject(value: machineInformation, settings: serializerSettings);
    }

    /// <summary>
    /// The CPU cache and core descriptions are pointless information in the hardware report.
    /// </summary>
    private sealed class SkipCpuCoresAndCachesResolver : DefaultContractResolver
    {
        /// <summary>
        /// One shared instance, so Json.NET's contract cache for this resolver is reused across
        /// reports.
        /// </summary>
        public static SkipCpuCoresAndCachesResolver Instance { get; } = new();

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Matches the names only on CPU and types derived from it. A property named Cores or
            // Caches on any other type is still written.
            var isCpuCoresOrCaches = typeof(Information.CPU).IsAssignableFrom(member.DeclaringType) &&
                                     member.Name is nameof(Information.CPU.Cores) or nameof(Information.CPU.Caches);
            if (isCpuCoresOrCaches)
            {
                property.Ignored = true;
            }
            return property;
        }
    }
}
