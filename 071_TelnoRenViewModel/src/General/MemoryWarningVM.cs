/*
 * Warns the user through toasts when system RAM or GPU memory usage is critical, checking both
 * every 30 seconds on a timer. RAM warnings repeat at most once per RamWarningCooldown. A GPU
 * warning appears once each time usage becomes critical and is armed again only after a
 * non-critical reading. Any exception during a check disposes the timer and stops monitoring.
 */
namespace TelnoRen.ViewModel.General;

using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;

public sealed class MemoryWarningVM : ReactiveObject, IDisposable
{
    public MemoryWarningVM(ISystemMemoryService systemMemoryService,
        IToastVM toastVM)
        : this(systemMemoryService, toastVM, new SystemTimeProvider())
    {
    }

    /// <summary>
    /// Takes the clock as a parameter, so the RAM cooldown can be driven by a supplied
    /// ITimeProvider.
    /// </summary>
    internal MemoryWarningVM(ISystemMemoryService systemMemoryService,
        IToastVM toastVM, ITimeProvider timeProvider)
    {
        _systemMemory = systemMemoryService ?? throw new ArgumentNullException(nameof(systemMemoryService));
        _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

        // Timer that checks memory every 30 seconds
        _timer = new Timer(CheckMemoryUsage, null,
            TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    #region Implementation

    /// <summary>
    /// Timer callback; both checks run in the same tick, RAM first.
    /// </summary>
    private void CheckMemoryUsage(object? state)
    {
        try
        {
            CheckRamUsage();
            CheckGpuUsage();
        }
        catch (Exception e)
        {
            Log.VM.Warn(e, "Failed to check memory usage - disabling memory monitoring");
            _timer?.Dispose();
        }
    }

    private void CheckRamUsage()
    {
        if (!_systemMemory.IsMemoryUsageCritical())
        {
            return;
        }

        var currentTime = _timeProvider.UtcNow;
        // _lastRamWarningTime starts at DateTime.MinValue, so the first critical reading always
        // warns. After that, a reading 3 minutes later is skipped, and one 6 minutes later warns
        // again.
        if (currentTime - _lastRamWarningTime < RamWarningCooldown)
        {
            return;
        }

        ShowCriticalRamWarning();
        // Stamped only after the toast is shown, so a throw in ShowCriticalRamWarning leaves the
        // cooldown unchanged.
        _lastRamWarningTime = currentTime;
    }

    private void CheckGpuUsage()
    {
        if (!_systemMemory.IsGpuMemoryMonitoringAvailable())
        {
            return;
        }

        var isGpuCritical = _systemMemory.IsGpuMemoryUsageCritical();

        switch (isGpuCritical)
        {
            case true when _lastGpuWarningShown:
                // Critical and we've already warned
                return;
            case true:
                ShowCriticalGpuWarning();
                _lastGpuWarningShown = true;
                break;
            default:
                // A non-critical reading rearms the warning for the next critical episode.
                _lastGpuWarningShown = false;
                break;
        }
    }

    private void ShowCriticalRamWarning()
    {
        var options = new ToastOptions
        {
            Type = ToastType.Warning,
            Duration = 8.s(),
            IsCloseButtonVisible = true
        };
        // Formats the text with options.Icon from the instance built above, so Type must be set
        // before this line.
        options = options with { Text = Loc.Service.GetFormattedString("Toast.Memory.RamCritical", options.Icon) };
        _toastVM.ShowToast(options);
    }

    private void ShowCriticalGpuWarning()
    {
        var options = new ToastOptions
        {
            Type = ToastType.Warning,
            Duration = 8.s(),
            IsCloseButtonVisible = true
        };
        options = options with { Text = Loc.Service.GetFormattedString("Toast.Memory.GpuCritical", options.Icon) };
        _toastVM.ShowToast(options);
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }

    #endregion

    #region Data Members

    private readonly ISystemMemoryService _systemMemory;
    private readonly IToastVM _toastVM;
    private readonly ITimeProvider _timeProvider;
    private readonly Timer _timer;
    private DateTime _lastRamWarningTime = DateTime.MinValue;
    private bool _lastGpuWarningShown;
    internal static readonly TimeSpan RamWarningCooldown = TimeSpan.FromMinutes(5);

    #endregion
}
