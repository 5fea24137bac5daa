/*
 * Adapts a WPF Application to the platform lifecycle interface. It forwards the application's
 * Activated and Deactivated events as its own, reads the main window handle on the UI thread, and
 * hands forced shutdown to ForcedProcessExit.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Windows;

public sealed class WpfApplicationLifecycle : IApplicationLifecycle, IDisposable
{
    private readonly Application _application;
    private readonly ForcedProcessExit _forcedExit;
    private bool _isDisposed;

    public WpfApplicationLifecycle(Application application)
        : this(application, new ForcedProcessExit())
    {
    }

    internal WpfApplicationLifecycle(Application application, ForcedProcessExit forcedExit)
    {
        _application = application ?? throw new ArgumentNullException(nameof(application));
        _forcedExit = forcedExit ?? throw new ArgumentNullException(nameof(forcedExit));
        _application.Activated += OnActivated;
        _application.Deactivated += OnDeactivated;
    }

    public event EventHandler? Activated;
    public event EventHandler? Deactivated;

    public nint GetMainWindowHandle()
    {
        // MainWindow may only be accessed on the UI thread, so marshal onto the dispatcher first.
        if (_application.Dispatcher is not null && !_application.Dispatcher.CheckAccess())
        {
            // Calls itself through the dispatcher, so the second pass runs on the UI thread, where
            // CheckAccess succeeds.
            return _application.Dispatcher.Invoke(GetMainWindowHandle);
        }

        var mainWindow = _application.MainWindow;
        return GetWindowHandle(mainWindow);
    }

    public void ForceShutdown(int exitCode, string reason)
        => _forcedExit.Run(exitCode, reason);

    private static nint GetWindowHandle(Window? window)
    {
        if (window is null)
        {
            return IntPtr.Zero;
        }

        var interopHelper = new WindowInteropHelper(window);
        // EnsureHandle creates the native window if it has not been shown yet, so a handle comes
        // back even before the window appears. With no main window the result is zero.
        return interopHelper.EnsureHandle();
    }

    private void OnActivated(object? sender, EventArgs e)
    {
        // Re-raised with this object as the sender, so subscribers never see the Application.
        Activated?.Invoke(this, e);
    }

    private void OnDeactivated(object? sender, EventArgs e)
    {
        Deactivated?.Invoke(this, e);
    }

    public void Dispose()
    {
        // A second Dispose does nothing, so the handlers are removed only once.
        if (_isDisposed)
        {
            return;
        }

        _application.Activated -= OnActivated;
        _application.Deactivated -= OnDeactivated;
        _isDisposed = true;
    }
}
