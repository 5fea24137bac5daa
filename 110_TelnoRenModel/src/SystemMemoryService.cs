using System;
using System.Diagnostics;
using System.Management;
using MelraLin.Video.Core.GPU;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model
{
    /// <summary>
    /// Service for monitoring system memory usage
    /// </summary>
    public sealed class SystemMemoryService : ISystemMemoryService, IDisposable
    {
        private readonly Process _currentProcess = Process.GetCurrentProcess();
        private readonly IGpuMemoryProvider? _gpuMemoryProvider;

        // Memory threshold for critical usage (85%)
        private const double MEMORY_THRESHOLD_PERCENTAGE = 0.85;

        public SystemMemoryService()
        {
            // Initialize GPU memory monitoring using the best available provider
            try
            {
                _gpuMemoryProvider = GpuProviderFactory.CreateBestMemoryProvider();
                
                if (_gpuMemoryProvider != null)
                {
                    Log.Model.Info($"GPU memory monitoring initialized with {_gpuMemoryProvider.VendorName} provider");
                }
                else
                {
                    Log.Model.Debug("No GPU memory provider available - GPU monitoring disabled");
                }
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Failed to initialize GPU memory monitoring");
                // Makes sure every later GPU call sees no provider and quietly returns its default
                // value.
                _gpuMemoryProvider = null;
            }
        }

        /// <summary>
        /// Gets total physical memory in bytes using WMI
        /// </summary>
        /// <returns>Total physical memory in bytes</returns>
        /// <exception cref="InvalidOperationException">Thrown when unable to detect total physical memory</exception>
        private long GetTotalPhysicalMemory()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                using var results = searcher.Get();
                
                foreach (ManagementObject obj in results)
                {
                    return Convert.ToInt64(obj["TotalPhysicalMemory"]);
                }
                
                throw new InvalidOperationException("Unable to detect total physical memory");
            }
            catch (InvalidOperationException)
            {
                throw; // Re-throw InvalidOperationException without wrapping
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to get total physical memory via WMI");
                throw new InvalidOperationException("Unable to detect total physical memory", ex);
            }
        }

        /// <summary>
        /// Gets system-wide memory usage in bytes using WMI
        /// </summary>
        /// <returns>Used system memory in bytes</returns>
        /// <exception cref="Exception">Thrown when unable to query system memory performance counters</exception>
        private long GetSystemMemoryUsage()
        {
            try
            {
                // Get memory performance data using WMI
                using var searcher = new ManagementObjectSearcher("SELECT AvailableBytes FROM Win32_PerfRawData_PerfOS_Memory");
                using var results = searcher.Get();
                
                foreach (ManagementObject obj in results)
                {
                    var availableBytes = Convert.ToInt64(obj["AvailableBytes"]);
                    // Total memory comes from a second WMI query. If that query throws, this
                    // attempt fails and the code moves on to the PerformanceCounter fallback.
                    var totalPhysicalMemory = GetTotalPhysicalMemory();
                    
                    // Used memory = Total - Available
                    return totalPhysicalMemory - availableBytes;
                }
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Failed to get system memory usage via WMI, using PerformanceCounter fallback");
            }

            // Fallback to PerformanceCounter
            try
            {
                using var memoryCounter = new PerformanceCounter("Memory", "Available Bytes");
                // The result of NextValue is a float, so casting it to long drops the fractional
                // part.
                var availableInBytes = (long)memoryCounter.NextValue();
                var totalMemory = GetTotalPhysicalMemory();
                
                return totalMemory - availableInBytes;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to get system memory usage");
                // Rethrows so that GetMemoryUsagePercentage can log the failure and report 0.
                throw;
            }
        }

        /// <summary>
        /// Gets current system memory usage as a percentage (0.0 to 1.0)
        /// </summary>
        /// <returns>Memory usage percentage</returns>
        public double GetMemoryUsagePercentage()
        {
            try
            {
                var totalMemory = GetTotalPhysicalMemory();
                var usedMemory = GetSystemMemoryUsage();
                
                // A zero total would divide by zero, so 0 is returned instead. For example, 12 GiB
                // used of 16 GiB gives 0.75.
                return totalMemory > 0 ? (double)usedMemory / totalMemory : 0.0;
            }
            catch (Exception ex)
            {
                // Any failure is reported as 0, which also makes IsMemoryUsageCritical return
                // false.
                Log.Model.Warn(ex, "Failed to get memory usage percentage - returning 0");
                return 0.0;
            }
        }

        /// <summary>
        /// Determines if memory usage is at critical levels (>= 85%)
        /// </summary>
        /// <returns>True if memory usage is critical, false otherwise</returns>
        public bool IsMemoryUsageCritical()
        {
            var usage = GetMemoryUsagePercentage();
            // The comparison is inclusive, so a value of exactly 0.85 counts as critical.
            return usage >= MEMORY_THRESHOLD_PERCENTAGE;
        }

        /// <summary>
        /// Checks if GPU memory monitoring is available
        /// </summary>
        /// <returns>True if GPU memory provider is available, false otherwise</returns>
        public bool IsGpuMemoryMonitoringAvailable()
        {
            return _gpuMemoryProvider?.IsAvailable ?? false;
        }

        /// <summary>
        /// Gets current GPU memory usage as a percentage (0.0 to 1.0)
        /// </summary>
        /// <returns>GPU memory usage percentage, 0.0 if unavailable</returns>
        public double GetGpuMemoryUsagePercentage()
        {
            // Also catches a provider that was never created because the factory returned null or
            // threw in the constructor.
            if (_gpuMemoryProvider?.IsAvailable != true)
                return 0.0;

            try
            {
                var memoryInfo = _gpuMemoryProvider.GetMemoryInfo();
                
                if (!memoryInfo.HasValue)
                    return 0.0;

                var info = memoryInfo.Value;
                // A zero total is treated as no usage rather than trusting the provider's own
                // percentage.
                return info.TotalMemory > 0 ? info.UsagePercentage : 0.0;
            }
            catch (Exception ex)
            {
                Log.Model.Debug(ex, "GPU memory usage query failed");
                return 0.0;
            }
        }

        /// <summary>
        /// Determines if GPU memory usage is at critical levels (>= 85%)
        /// </summary>
        /// <returns>True if GPU memory usage is critical, false otherwise or if monitoring unavailable</returns>
        public bool IsGpuMemoryUsageCritical()
        {
            // An unavailable GPU is reported as not critical rather than showing up as 0 usage.
            if (_gpuMemoryProvider?.IsAvailable != true)
                return false;

            var usage = GetGpuMemoryUsagePercentage();
            return usage >= MEMORY_THRESHOLD_PERCENTAGE;
        }

        public void Dispose()
        {
            // Releases the handle for the current process, which this service obtained in its
            // field initialiser.
            _currentProcess?.Dispose();
            _gpuMemoryProvider?.Dispose();
        }
    }
}
