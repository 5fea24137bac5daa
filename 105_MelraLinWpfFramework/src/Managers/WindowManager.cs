/*
 * Creates WPF windows of a given window type, applies placement and sizing options, and returns
 * each one wrapped with its view model bound. Each factory method builds the window with its
 * parameterless constructor, passes it through SetWindowProperties, and then hands it to
 * ProcessNewWindow. The single instance holds no state, so callers may use it from any point.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Win32.InteropHelpers;
using MelraLin.WpfFramework.Controls;
using MotionCatalyst.Logging;
using System;
using System.Windows;
using System.Windows.Interop;
using Vanara.PInvoke;
using Window = System.Windows.Window;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace MelraLin.WpfFramework.Managers;

public sealed class WindowManager
{
    public static WindowManager Instance { get; } = new();
    private WindowManager() { }

    public WindowManagerWindow<TWindow, TDataContext> CreateChildWindow<TWindow, TDataContext>(
        DependencyObject uiElementInWindow,
        TDataContext dataContext,
        WindowProperties windowProperties = default)
        where TWindow : CustomWindow, IBindWindow<TDataContext>, new()
        where TDataContext : class
    {
        // Window.GetWindow returns null when the element is not hosted in any window, and that
        // case throws instead of creating an unowned child.
        var ownerWindow = Window.GetWindow(uiElementInWindow);
        if (ownerWindow == null) throw new ArgumentException("No window hosting this UI element.")
            .AddData(uiElementInWindow);

        TWindow window = new();
        SetWindowProperties(ownerWindow, false, window, windowProperties);
        return ProcessNewWindow(dataContext, window);
    }

    public WindowManagerWindow<TWindow, TDataContext> CreateChildWindow<TWindow, TDataContext>(
        Window ownerWindow,
        TDataContext dataContext,
        WindowProperties windowProperties = default)
        where TWindow : CustomWindow, IBindWindow<TDataContext>, new()
        where TDataContext : class
    {
        TWindow window = new();
        SetWindowProperties(ownerWindow, false, window, windowProperties);
        return ProcessNewWindow(dataContext, window);
    }

    public WindowManagerWindow<TWindow, TDataContext> CreatePrimaryWindow<TWindow, TDataContext>(
        TDataContext dataContext,
        WindowProperties windowProperties = default)
        where TWindow : CustomWindow, IBindWindow<TDataContext>, new()
        where TDataContext : class
    {
        TWindow window = new();
        // The new window is passed as its own parent; with isPrimaryWindow true, no Owner is
        // assigned.
        SetWindowProperties(window, true, window, windowProperties);
        return ProcessNewWindow(dataContext, window);
    }

    private WindowManagerWindow<TWindow, TDataContext> ProcessNewWindow<TWindow, TDataContext>(
        TDataContext dataContext, TWindow childWindow)
        where TWindow : CustomWindow, IBindWindow<TDataContext>
        where TDataContext : class
    {
        // The wrapper binds the data context right away through its helper; the dispose callback
        // given here does nothing.
        return new WindowManagerWindow<TWindow, TDataContext>(childWindow, dataContext, () => { });
    }

    /// <summary>
    /// Sets the owner and minimize button, defaults the startup location to CenterOwner when none
    /// is given, and in RelativeToParent mode sizes the window as a fraction of the parent.
    /// </summary>
    private void SetWindowProperties(Window parentWindow, bool isPrimaryWindow, Window window,
        WindowProperties windowProperties = default)
    {
        // Owner and minimize visibility exist only on CustomWindow, so a plain Window skips them.
        if (window is CustomWindow customChildWindow)
        {
            if (!isPrimaryWindow) customChildWindow.Owner = parentWindow;
            customChildWindow.MinimizeVisible = !windowProperties.HideMinimize;
        }

        window.WindowStartupLocation = windowProperties.WindowStartupLocation ?? WindowStartupLocation.CenterOwner;

        // This is null when the parent is not a DpiAwareWindow, which picks the Win32 monitor
        // lookup below.
        var dpiAwareWindow = parentWindow as DpiAwareWindow;
        // Self, Absolute and the default value all leave the window's size as it is.
        if (windowProperties.SizeMode == WindowProperties.SizeModeEnum.RelativeToParent)
        {
            if (parentWindow.WindowState == WindowState.Maximized)
            {
                // The parent window doesn't give us the information about its monitor because it's fullscreen.
                // We'll instead have to find the monitor it is on and make use of its information to figure out
                // how big to make things.
                var monitor = dpiAwareWindow != null
                    ? dpiAwareWindow.InteropWindow.GetCurrentMonitor()
                    : Monitor.FromWindow(new HWND(new WindowInteropHelper(parentWindow).EnsureHandle()),
                        User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
                // On a failed refresh the window keeps its own size and only a warning is logged.
                if (monitor.TryRefresh())
                {
                    // For example, a 1920 by 1040 work area with RelativeSize 0.9 gives 1728 by
                    // 936.
                    window.Width = monitor.WorkArea.Width * windowProperties.RelativeSize;
                    window.Height = monitor.WorkArea.Height * windowProperties.RelativeSize;
                }
                else
                {
                    // Something is wrong with the interop. 
                    // It's not a serious issue, as the window opening won't break,
                    // it'll just be bigger than desired.
                    Log.Present.Warn("Could not read the parent window's monitor; keeping the window's own size.");
                }
            }
            else
            {
                // For example, a 1000 by 800 parent with RelativeSize 0.9 gives a 900 by 720
                // window.
                window.Width = parentWindow.Width * windowProperties.RelativeSize;
                window.Height = parentWindow.Height * windowProperties.RelativeSize;
            }
        }
    }
}
