/*
 * Reports system and GPU memory usage percentages with critical flags. GPU monitoring may be
 * unavailable.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public interface ISystemMemoryService : IDisposable
{
    double GetMemoryUsagePercentage();
    bool IsMemoryUsageCritical();
    bool IsGpuMemoryMonitoringAvailable();
    double GetGpuMemoryUsagePercentage();
    bool IsGpuMemoryUsageCritical();
}
