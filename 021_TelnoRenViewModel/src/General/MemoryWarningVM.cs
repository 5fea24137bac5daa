/*
 * Polls the system memory service every 30 seconds and shows a warning toast when RAM usage is
 * critical, or GPU memory usage where GPU monitoring is available. Each resource has a flag so
 * that its toast appears once per critical period. The flag is set when the toast is shown and
 * cleared once usage is no longer critical, which allows a later warning. An exception during any
 * check disposes the timer, and monitoring does not resume.
 */
using MelraLin.WPF.VM;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Logging.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

public sealed class MemoryWarningVM : ViewModelBase
{
    private readonly ISystemMemoryService _systemMemory;
    private readonly IToastVM _toastVM;
    /// <summary>
    /// System.Threading.Timer; its callback runs on thread-pool threads, not on the UI thread.
    /// </summary>
    private readonly Timer _timer;
    private bool _lastRamWarningShown;
    private bool _lastGpuWarningShown;

    public MemoryWarningVM(ISystemMemoryService systemMemoryService, IToastVM toastVM)
    {
        _systemMemory = systemMemoryService ?? throw new ArgumentNullException(nameof(systemMemoryService));
        _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));

        // Check memory every 30 seconds
        _timer = new Timer(CheckMemoryUsage, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    private void CheckMemoryUsage(object state)
    {
        try
        {
            CheckRamUsage();
            CheckGpuUsage();
        }
        catch (Exception ex)
        {
            // Log the error and stop the timer to prevent crashes
            Log.VM.Warn(ex, "Failed to check memory usage - disabling memory monitoring");
            // Disposing the timer stops further ticks, so one failed check ends both RAM and GPU
            // monitoring.
            _timer?.Dispose();
        }
    }

    private void CheckRamUsage()
    {
        if (_systemMemory.IsMemoryUsageCritical())
        {
            if (!_lastRamWarningShown)
            {
                ShowCriticalRamWarning();
                _lastRamWarningShown = true;
            }
        }
        else
        {
            _lastRamWarningShown = false;
        }
    }

    /// <summary>
    /// Without GPU monitoring, the GPU flag is left unchanged and no toast is shown.
    /// </summary>
    private void CheckGpuUsage()
    {
        if (!_systemMemory.IsGpuMemoryMonitoringAvailable())
        {
            return;
        }

        if (_systemMemory.IsGpuMemoryUsageCritical())
        {
            if (!_lastGpuWarningShown)
            {
                ShowCriticalGpuWarning();
                _lastGpuWarningShown = true;
            }
        }
        else
        {
            _lastGpuWarningShown = false;
        }
    }

    private void ShowCriticalRamWarning()
    {
        // The usage value is multiplied by 100 for display; for example, 0.923 becomes 92.3 and is
        // shown as "92" by F0.
        var memoryPercent = _systemMemory.GetMemoryUsagePercentage() * 100;

        // The with expression below copies these options and adds the text, which begins with the
        // options' Icon.
        var options = new ToastOptions
        {
            Type = ToastType.Warning,
            Duration = TimeSpan.s(8),
            IsCloseButtonVisible = true
        };

        // RAM warning - use actual memory data
        _toastVM.ShowToast(options with { Text = $"{options.Icon} RAM usage is critically high ({memoryPercent:F0}%). Some features may not function as expected." });
    }

    private void ShowCriticalGpuWarning()
    {
        var gpuPercent = _systemMemory.GetGpuMemoryUsagePercentage() * 100;

        var options = new ToastOptions
        {
            Type = ToastType.Warning,
            Duration = TimeSpan.s(8),
            IsCloseButtonVisible = true
        };

        // GPU warning - use actual GPU memory data
        _toastVM.ShowToast(options with { Text = $"{options.Icon} GPU memory usage is critically high ({gpuPercent:F0}%). Video processing may be affected." });
    }

    /// <summary>
    /// Disposes the injected memory service as well as the timer.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
        _systemMemory?.Dispose();
    }
}
