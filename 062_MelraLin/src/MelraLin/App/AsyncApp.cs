using System.Threading;
using System.Windows;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Dialogs;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Utilities;
using ReactiveUI;
using TelnoRen.Utilities.Threads;
using Vanara.PInvoke;

namespace MelraLin.App;

/// <summary>
/// Runs the WPF application (MotionCatalyst.App) on its own STA "GUI Thread" with a running
/// dispatcher, so the start-up can await it; Dispose shuts it down. The current form of the older
/// MotionCatalyst.AsyncApp (060): the theme is loaded by StartupModel once ThemeManager knows the
/// product, and the referenced assemblies load as usual instead of by file name.
/// </summary>
internal sealed class AsyncApp : IDisposable
{
    private readonly SafeApplication _safeApplication;
    private Application? _app;
    private bool _isDisposed;

    public AsyncApp(SafeApplication safeApplication)
    {
        _safeApplication = safeApplication ?? throw new ArgumentNullException(nameof(safeApplication));
    }

    public void Dispose()
    {
        // Repeated calls do nothing; the flag is set in finally even when shutdown returns early
        // or fails.
        if (_isDisposed)
            return;
        try
        {
            // Detaches the dialogs and safe application from the dispatcher before shutdown, so
            // nothing is posted to a stopping UI thread.
            _safeApplication.BindToApp(null);
            MessageDialog.Current.SetDispatcher(null);
            var app = _app;
            if (app == null)
            {
                Log.App.Warn("App is null, unable to shutdown app");
                return;
            }

            try
            {
                // Shutdown must run on the UI thread; cancellation during shutdown is ignored.
                app.Dispatcher.Invoke(() => app.Shutdown());
            }
            catch (OperationCanceledException)
            {
                // NOP
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>Completes with the application once its dispatcher is running.</summary>
    public Task<Application> StartAsync()
    {
        var tcs = new TaskCompletionSource<Application>();
        var thread = new Thread(() =>
        {
            try
            {
                // Explicit shutdown keeps the app alive with no windows open; it stops only through
                // Dispose.
                _app = new global::MotionCatalyst.App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                // https://www.pinvoke.net/default.aspx/shcore.setprocessdpiawareness
                SHCore.SetProcessDpiAwareness(SHCore.PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE);

                _safeApplication.BindToApp(_app);
                MessageDialog.Current.SetDispatcher(_app.Dispatcher);

                var scheduler = new DispatcherScheduler(_app.Dispatcher);
                ThreadingDiscipline.Initialize(_app.Dispatcher.Thread.ManagedThreadId, scheduler);
                RxApp.MainThreadScheduler = scheduler;

                ExternalLibrariesHelper.ActivateLicenses();

                // Queued before Run, so the result is set only once the message loop is processing
                // work.
                _app.Dispatcher.BeginInvoke(new Action(() => tcs.SetResult(_app)));
                _app.Run();
            }
            catch (Exception ex)
            {
                // Startup failures reach the awaiting caller instead of crashing the GUI thread.
                tcs.TrySetException(ex);
            }
        })
        { Name = "GUI Thread" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }
}
