/*
 * Ties a WPF window's native placement to caller-supplied load and save delegates. Once the native
 * handle exists, a saved WINDOWPLACEMENT is read and applied with SetWindowPlacement. After that,
 * location and state changes are combined and throttled so the placement is saved after five quiet
 * seconds, and it is saved again when the window starts closing. The HWND captured at
 * SourceInitialized is the shared state that Save depends on, and closing the window releases
 * every subscription through Dispose. Separate helpers compare monitor size and DPI against the
 * window's minimum size and show informational dialogs, with the high-DPI one honouring a stored
 * "do not show again" choice.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Helpers;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using User32 = Vanara.PInvoke.User32;
using MelraLin.Win32;
using MelraLin.Win32.InteropHelpers;
using IEventPattern = System.Reactive.EventPattern<object>;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using Window = System.Windows.Window;

namespace MotionCatalyst.Present
{
    public sealed class RestoreWindowPlacement : IDisposable
    {
        /// <summary>
        /// Quiet period for the throttle: a save happens only after five seconds with no further
        /// location or state event, and each new event restarts that wait.
        /// </summary>
        private readonly TimeSpan _saveThrottle = TimeSpan.FromSeconds(5);
        private readonly UserDecisions _userDecisions = new UserDecisions();
        private readonly Func<WINDOWPLACEMENT?> _getSavedPlacement;
        private readonly IDisposable _locationChangedSubscription;
        private readonly Action<WINDOWPLACEMENT> _savePlacement;
        private readonly CustomWindow _window;
        /// <summary>
        /// Stays at its default null value until SourceInitialized assigns it, and Save returns
        /// early while it is null.
        /// </summary>
        private HWND _windowHandleHwnd;

        public RestoreWindowPlacement(CustomWindow window, Func<WINDOWPLACEMENT?> getSavedPlacement, Action<WINDOWPLACEMENT> savePlacement)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _getSavedPlacement = getSavedPlacement ?? throw new ArgumentNullException(nameof(getSavedPlacement));
            _savePlacement = savePlacement ?? throw new ArgumentNullException(nameof(savePlacement));

            // SourceInitialized is the earliest point at which the native handle exists, so both
            // the restore and the handle capture hang off it.
            window.SourceInitialized += WindowOnSourceInitialized;
            window.Closed += WindowOnClosed;
            window.Closing += WindowOnClosing;
            var locationChanged = Observable.FromEventPattern(h => window.LocationChanged += h, h => window.LocationChanged -= h);
            var stateChanged = Observable.FromEventPattern(h => window.StateChanged += h, h => window.StateChanged -= h);
            // CombineLatest emits nothing until both LocationChanged and StateChanged have fired
            // at least once; after that every event of either kind feeds the throttle.
            // DispatcherScheduler.Current binds the throttled Save to the dispatcher of the
            // constructing thread.
            _locationChangedSubscription = locationChanged.CombineLatest(stateChanged)
                .Throttle(_saveThrottle, DispatcherScheduler.Current)
                .Subscribe(_ => Save());
        }

        /// <summary>
        /// Closed follows Closing, so the immediate save has already run before the handlers and
        /// the throttle subscription are released here.
        /// </summary>
        private void WindowOnClosed(object sender, EventArgs eventArgs)
        {
            Dispose();
        }

        /// <summary>
        /// Saves at once, because a throttled save still waiting when Closed disposes the
        /// subscription would otherwise never run.
        /// </summary>
        private void WindowOnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            Save();
        }

        /// <summary>
        /// Disposing the Rx subscription also removes the LocationChanged and StateChanged handlers
        /// that FromEventPattern attached.
        /// </summary>
        public void Dispose()
        {
            _window.SourceInitialized -= WindowOnSourceInitialized;
            _window.Closed -= WindowOnClosed;
            _window.Closing -= WindowOnClosing;
            _locationChangedSubscription.Dispose();
        }

        /// <summary>
        /// Reads the handle once into a local, asks Win32 for the current placement, and returns
        /// silently if that call fails. Exceptions from the save delegate are logged with the
        /// window type attached and are not rethrown, so a failing store cannot break closing.
        /// </summary>
        private void Save()
        {
            var hWnd = _windowHandleHwnd;
            if (hWnd.IsNull)
                return;
            try
            {
                WINDOWPLACEMENT windowPlacement = default;
                if (!GetWindowPlacement(hWnd, ref windowPlacement))
                    return;
                
                _savePlacement(windowPlacement);
            }
            catch (Exception e)
            {
                e.Data["WindowType"] = _window.GetType();
                Log.Present.Error(e, "Failed to save placement.");
            }
        }

        /// <summary>
        /// GetWin32Info assigns the handle before it can fail, so even when the
        /// InvalidOperationException is thrown and logged, the handle is kept and later saves still
        /// work. Any failure leaves the window at its default position.
        /// </summary>
        private void WindowOnSourceInitialized(object sender, EventArgs eventArgs)
        {
            try
            {
                // Get Win32 info to be able to restore placement.
                if (!GetWin32Info(_window, out _windowHandleHwnd, out HMONITOR hmonitor, out MONITORINFO monitorInfo))
                    throw new InvalidOperationException();
                
                var windowPlacement = _getSavedPlacement();
                if (windowPlacement.HasValue)
                {
                    RestorePlacement(windowPlacement.Value, _windowHandleHwnd);
                    
                    // We just moved the window, so re-fetch the win32 values
                    if (!GetWin32Info(_window, out _windowHandleHwnd, out hmonitor, out monitorInfo))
                        throw new InvalidOperationException();
                }
            }
            catch (Exception e)
            {
                Log.Present.Error(e, "Failed to restore placement.");
            }
        }

        /// <summary>
        /// EnsureHandle creates the native window if it does not exist yet. The method returns
        /// false if no monitor is found, GetWindowInfo fails, or GetMonitorInfo fails, and hwnd is
        /// set on every path. cbSize must be filled in before GetMonitorInfo, as the Win32 API
        /// requires.
        /// </summary>
        private static unsafe bool GetWin32Info(Window window, out HWND hwnd, out HMONITOR monitor, out MONITORINFO monitorInfo)
        {
            var windowInteropHelper = new WindowInteropHelper(window);
            var handle = windowInteropHelper.EnsureHandle();
            hwnd = new HWND(handle);
            
            monitor = MonitorFromWindow(hwnd, MonitorFlags.MONITOR_DEFAULTTONEAREST);
            if (monitor == HMONITOR.NULL)
            {
                monitorInfo = default;
                return false;
            }

            WINDOWINFO windowInfo = default;
            if (!GetWindowInfo(hwnd, ref windowInfo))
            {
                monitorInfo = default;
                return false;
            }
            
            monitorInfo = new MONITORINFO
            {
                cbSize = (uint)Marshal.SizeOf<MONITORINFO>()
            };
            return GetMonitorInfo(monitor, ref monitorInfo);
        }

        /// <summary>
        /// IsFullscreen is cleared before the placement is applied. The result of
        /// SetWindowPlacement is only logged, so a failed restore does not throw.
        /// </summary>
        private unsafe void RestorePlacement(WINDOWPLACEMENT w, HWND hwnd)
        {
            if (_window.IsFullscreen)
                _window.IsFullscreen = false;
            
            // Because sometimes callers just instantiates a WINDOWPLACEMENT()
            w.length = (uint)Marshal.SizeOf<WINDOWPLACEMENT>();
            if (SetWindowPlacement(hwnd, w))
            {
                var placement = w.rcNormalPosition;
                Log.Present.Info($"Restored placement to pos: ({placement.Location.X}, {placement.Location.Y}), width: {placement.Width}, height: {placement.Height}, flags: {w.flags}, showCmd: {w.showCmd}, minPos: ({w.ptMinPosition.X}, {w.ptMinPosition.Y}), maxPos: ({w.ptMaxPosition.X}, {w.ptMaxPosition.Y})");
            }
            else
            {
                var placement = w.rcNormalPosition;
                Log.Present.Warn($"Failed to restore placement to pos: ({placement.Location.X}, {placement.Location.Y}), width: {placement.Width}, height: {placement.Height}, flags: {w.flags}, showCmd: {w.showCmd}, minPos: ({w.ptMinPosition.X}, {w.ptMinPosition.Y}), maxPos: ({w.ptMaxPosition.X}, {w.ptMaxPosition.Y})");
            }
        }

        /// <summary>
        /// Converts the monitor's pixel size to logical units and compares it with MinWidth and
        /// MinHeight. For example, a 1280x720 monitor at 150% gives 853x480 logical, so a MinHeight
        /// of 600 triggers the dialog. If the monitor cannot be refreshed, both checks are skipped.
        /// </summary>
        private void WarnOnLowResolutionAndHighDpi(MONITORINFO monitorInfo)
        {
            if (monitorInfo.IsDefault())
                throw new ArgumentNullException(nameof(monitorInfo));
            
            var minimumLogicalSize = new Size(_window.MinWidth, _window.MinHeight);
            var minimumDeviceSize = _window.EffectiveDPI.LogicalSizeToDevice(minimumLogicalSize);
            
            var currentMonitorSize = new Size(monitorInfo.rcMonitor.Width, monitorInfo.rcMonitor.Height);
            var currentMonitorLogicalSize = _window.EffectiveDPI.DeviceSizeToLogical(currentMonitorSize);

            var monitor = _window.InteropWindow.GetCurrentMonitor();
            if (!monitor.TryRefresh())
            {
                Log.Present.Warn("Could not read the main window's monitor; skipping the resolution and DPI checks.");
                return;
            }
            if (currentMonitorLogicalSize.Height < minimumLogicalSize.Height || currentMonitorLogicalSize.Width < minimumLogicalSize.Width)
            {
                // {0} and {1} are the logical minimum size, {2} and {3} the device minimum size,
                // {4} the DPI factor (P0 renders 1.5 as 150 %), and {5} the product name.
                string text = "The resolution on your monitor is too low.\r\n{5} will work, but the window may be cut off.\r\nThe minimum resolution is {0}x{1} at 100% DPI ({2}x{3} at the current DPI of {4:P0})";
                text = string.Format(text, 
                    minimumLogicalSize.Width,
                    minimumLogicalSize.Height,
                    minimumDeviceSize.Width,
                    minimumDeviceSize.Height,
                    monitor.DPI.PixelsPerInchXFactor,
                    ProductInformation.ProductName);
                    
                MessageDialog.Current.ShowInfoDialog(_window, "Low resolution detected", text, TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK);
            }
                
            // Fire and forget.
            Task.Run(() => HandleHighDpiAsync(monitor)).ForgetAsync(null);
        }

        /// <summary>
        /// Shows the dialog only when the horizontal DPI factor is at least 1.5 and the stored
        /// decision is not to skip it, so a factor of 1.25 never shows it.
        /// </summary>
        private async Task HandleHighDpiAsync(Monitor monitor)
        {
            bool skipHighDpiDialog = await _userDecisions.GetSkipHighDpiDialogAsync();
            if (monitor.DPI.PixelsPerInchXFactor >= 1.5 && skipHighDpiDialog == false)
            {
                string text = "We've detected that you are using a high DPI (150% or more).\n" +ProductInformation.ProductName + " will work, but some things may not render correctly.";
                MessageDialog.Current.ShowInfoDialog(_window, "High DPI detected", text, new UserChoice("Do not show this message again", CheckBoxAction));
            }
        }

        /// <summary>
        /// A null checkbox state leaves the stored decision unchanged, while true or false
        /// overwrites it.
        /// </summary>
        private void CheckBoxAction(bool? isChecked)
        {
            if (isChecked == null)
                return;
            _userDecisions.SetSkipHighDpiDialog(isChecked.Value);
        }
    }
}
