/*
 * Hooks process-wide handlers for unhandled exceptions from the AppDomain and the task scheduler,
 * plus a WPF dispatcher once BindToApp is called, and routes each exception through
 * HandleUnhandledException. That method sorts faults. Render-thread out-of-memory errors and some
 * render or window-handle failures end the process after error reports are flushed. Known harmless
 * socket, SDK and WPF touch or stylus faults are logged or dropped. Everything else is tagged in
 * Exception.Data, optionally dumped and raised to UnhandledException subscribers. Flushing, the
 * fatal message and termination go through settable delegates, and Dispose unhooks the handlers.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using Sentry;

using MelraLin.MotionCatalyst.Services.Files;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Extensions;
using MelraLin.Collect.Foresight;

namespace MelraLin.App;

public sealed class SafeApplication : IDisposable
{
    /// <summary>
    /// Keys written into Exception.Data, so subscribers can tell where a fault came from and
    /// whether the process was closing.
    /// </summary>
    private static class ExceptionDataKeys
    {
        public const string UnhandledExceptionSource = nameof(UnhandledExceptionSource);
        public const string IsApplicationClosing = nameof(IsApplicationClosing);
        public const string ProcessPrivateBytes = nameof(ProcessPrivateBytes);
    }

    public enum ExceptionSource
    {
        AppDomain,
        Dispatcher,
        TaskScheduler,
        MainThread
    }

    /// <summary>
    /// Compared with NativeErrorCode in the touch-fault filters below.
    /// </summary>
    private const int ErrorInvalidWindowHandle = 0x578;
    /// <summary>
    /// Upper bound on waiting for queued error reports to be sent before the process is ended.
    /// </summary>
    private static readonly TimeSpan ErrorReportFlushTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// How long the fatal message thread is waited on before termination goes ahead anyway.
    /// </summary>
    private static readonly TimeSpan FatalMessageTimeout = TimeSpan.FromMinutes(2);

    private Application? _app;
    private readonly MiniDumpHelper _miniDumpHelper;
    private readonly DirectoryInfo _miniDumpsPaths;
    private bool _isDisposed;
    private readonly AutomationTreeFaultRecorder _automationTreeFaultRecorder;
    /// <summary>
    /// Holds 0 until the first render-thread out-of-memory fault is handled, then 1. It is changed
    /// with Interlocked so only one thread runs that shutdown path.
    /// </summary>
    private int _renderThreadOutOfMemoryHandled;

    /// <summary>
    /// This delegate and the next two default to the Sentry flush, a native message box and
    /// Environment.FailFast; all three are settable, so the handling logic stays the same when they
    /// are swapped.
    /// </summary>
    internal Action<TimeSpan> FlushErrorReports { get; set; } = timeout => SentrySdk.Flush(timeout);

    internal Action<string> ShowFatalMessage { get; set; } = ShowNativeFatalMessage;

    internal Action<string> TerminateProcess { get; set; } = Environment.FailFast;

    /// <summary>
    /// Both arguments are required. The procdump file must exist, and the dumps directory is
    /// created when missing. Dispatcher faults are only caught after BindToApp.
    /// </summary>
    public SafeApplication(DirectoryInfo miniDumpsPaths, FileInfo procdumpFileInfo)
    {
        _miniDumpsPaths = miniDumpsPaths ?? throw new ArgumentNullException(nameof(miniDumpsPaths));
        ArgumentNullException.ThrowIfNull(procdumpFileInfo, nameof(procdumpFileInfo));

        _miniDumpHelper = new MiniDumpHelper(procdumpFileInfo);

        AppDomain.CurrentDomain.UnhandledException += AppDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

        // Refresh drops cached file-system state, so the existence checks reflect the disk as it
        // is now.
        procdumpFileInfo.Refresh();
        procdumpFileInfo.AssertExists();

        _miniDumpsPaths.Refresh();
        if (!_miniDumpsPaths.Exists)
            _miniDumpsPaths.Create();

        _automationTreeFaultRecorder = AutomationTreeFaultRecorder.Start();
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_isDisposed)
            return;

        // The finally block still disposes the recorder and sets the flag if unhooking throws.
        try
        {
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            if (_app != null)
                _app.Dispatcher.UnhandledException -= DispatcherOnUnhandledException;

            AppDomain.CurrentDomain.UnhandledException -= AppDomainOnUnhandledException;
        }
        finally
        {
            _automationTreeFaultRecorder.Dispose();
            _isDisposed = true;
        }
    }

    private void TaskSchedulerOnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
    {
        var exception = unobservedTaskExceptionEventArgs.Exception;
        // Marking the exception observed keeps the runtime from applying its unobserved-exception
        // escalation to this task.
        unobservedTaskExceptionEventArgs.SetObserved();

        HandleUnhandledException(ExceptionSource.TaskScheduler, exception, isCrashing: false);
    }

    private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var exception = e.Exception;
        // Marking the exception handled keeps the dispatcher running, so the isCrashing value
        // passed below is always false.
        e.Handled = true;

        HandleUnhandledException(ExceptionSource.Dispatcher, exception, isCrashing: !e.Handled);
    }

    private void AppDomainOnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // The cast takes ExceptionObject to be an Exception; IsTerminating tells whether the
        // runtime ends the process after this handler.
        var exception = (Exception)e.ExceptionObject;

        HandleUnhandledException(ExceptionSource.AppDomain, exception, e.IsTerminating);
    }

    /// <summary>
    /// Filters run in a fixed order and the first match wins. Render-thread out-of-memory comes
    /// first, so it is still recognised after shutdown has begun. The render and invalid-handle
    /// failures that end the process come next. Once an out-of-memory shutdown is running, every
    /// other fault is only logged as a warning. Socket faults, SDK-only task faults and three known
    /// WPF dispatcher faults are dropped or logged. Only what remains reaches dumps and
    /// subscribers.
    /// </summary>
    public void HandleUnhandledException(ExceptionSource exceptionSource, Exception ex, bool isCrashing)
    {
        if (IsRenderThreadOutOfMemoryFault(ex))
        {
            HandleRenderThreadOutOfMemory(exceptionSource, ex);
            return;
        }

        // [WPF|WIN32|COMException (0x88980404)] Encountered a failure on the render thread.
        // - UCEERR_RENDERTHREADFAILURE
        // https://stackoverflow.com/a/14230180
        // https://stackoverflow.com/questions/11330552/workaround-for-wpf-exceptions-on-render-thread
        if (ex is COMException && ex.Message.Contains("UCEERR_RENDERTHREADFAILURE"))
        {
            Log.App.Error(ex, "Encountered a WPF render thread failure. Application will be closed");
            // Reports are flushed first because FailFast, the default, ends the process
            // immediately and queued events would be lost.
            FlushErrorReportsBeforeTermination();
            TerminateProcess("Encountered a WPF render thread failure. Application will be closed");
            // The return only matters when TerminateProcess has been replaced with a delegate that
            // returns.
            return;
        }

        // e.g. BrowserWindow - "Invalid handle to a window, path, or surface." - ERROR_INVALID_WINDOW_HANDLE (0x578) - WIN32 - https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
        if (ex is Win32Exception && ex.Message.Contains("Invalid handle"))
        {
            Log.App.Error(ex, "Encountered a WPF render thread failure. Application will be closed");
            FlushErrorReportsBeforeTermination();
            TerminateProcess("Encountered a WPF render thread failure. Application will be closed");
            return;
        }

        // Volatile.Read sees the flag that another thread set through Interlocked.Exchange in
        // HandleRenderThreadOutOfMemory.
        if (Volatile.Read(ref _renderThreadOutOfMemoryHandled) != 0)
        {
            Log.App.Warn(ex, "Unhandled exception while the application closes after a render thread failure.");
            return;
        }

        // The fault is also dropped when a SocketException appears among GetInnerExceptions, for
        // example inside an AggregateException from a task.
        if (ex is SocketException || ex.GetInnerExceptions().OfType<SocketException>().Any())
        {
            // don't report socket exceptions - often timeouts that don't need a call to attention to
            return;
        }

        // The SDK filter applies only to task-scheduler faults; the same exception arriving from
        // the dispatcher goes on to be reported.
        if (exceptionSource == ExceptionSource.TaskScheduler && ForesightSdk.IsSdkOnlyFault(ex))
        {
            Log.App.Warn(ex, "Unobserved task exception inside the Foresight SDK, not shown to the user.");
            return;
        }

        // This filter and the two after it apply only to dispatcher faults. They match on
        // exception type, native error code and frame names in the stack trace text.
        if (exceptionSource == ExceptionSource.Dispatcher && IsTouchInputOnDestroyedWindowFault(ex))
        {
            // WPF's touch tracker can still process input after the touched window destroyed its native handle.
            Log.App.Warn(ex, "WPF touch input failed on a destroyed window, not shown to the user.");
            return;
        }

        if (exceptionSource == ExceptionSource.Dispatcher && IsTouchTooltipOnDestroyedWindowFault(ex))
        {
            // WPF's touch tooltip service can still check input after the touched window destroyed its native handle.
            Log.App.Warn(ex, "WPF tooltip check for touch input failed on a destroyed window, not shown to the user.");
            return;
        }

        if (exceptionSource == ExceptionSource.Dispatcher && IsStylusCaptureOnClosingPopupFault(ex))
        {
            // Releasing touch capture while a tooltip/popup closes can reach the still-installed stylus branch of
            // WPF's capture service after that service has been cleared.
            Log.App.Warn(ex, "WPF stylus capture change failed on a closing popup, not shown to the user.");
            return;
        }

        // These entries travel with the exception to UnhandledException subscribers.
        ex.Data[ExceptionDataKeys.UnhandledExceptionSource] = exceptionSource;
        ex.Data[ExceptionDataKeys.IsApplicationClosing] = isCrashing;

        // Ensures the stack trace is generated AND saved as part of the exception before we write the dump below
        _ = ex.StackTrace;

        // The outer catch keeps a failing log call or subscriber from throwing out of an exception
        // handler.
        try
        {
            using (var processes = Process.GetCurrentProcess())
            {
                // Logged in whole megabytes: 734,003,200 bytes / 1024 / 1024 logs 700 Mb.
                Log.App.Info($"{processes.PrivateMemorySize64 / 1024 / 1024} Mb");
            }

            // A dump failure is swallowed so that subscribers are still notified.
            try
            {
                // Dumping is off unless DumpManagedExceptions has been set.
                if (DumpManagedExceptions)
                    _miniDumpHelper?.DumpUnhandledException(_miniDumpsPaths);
            }
            catch (Exception)
            { }

            OnUnhandledException(exceptionSource, ex, isCrashing);
        }
        catch (Exception)
        {
            // no-op on errors - can happen if the error reporting service can't be initialized for some reason
        }
    }

    /// <summary>
    /// Runs at most once per instance: the first caller swaps the flag to 1 and carries out the
    /// shutdown, and later callers only log. Each step is wrapped, so a failure while reading
    /// memory, tagging, logging or showing the message cannot stop the process from being ended.
    /// </summary>
    private void HandleRenderThreadOutOfMemory(ExceptionSource exceptionSource, Exception ex)
    {
        if (Interlocked.Exchange(ref _renderThreadOutOfMemoryHandled, 1) != 0)
        {
            Log.App.Warn("The WPF render thread failure repeated while the application closes.");
            return;
        }

        // Stays -1 when the memory size cannot be read; the log line then shows 0 MB, because -1 /
        // 1024 / 1024 is 0 in integer division.
        long processPrivateBytes = -1;

        try
        {
            using var process = Process.GetCurrentProcess();
            processPrivateBytes = process.PrivateMemorySize64;
        }
        catch (Exception)
        { }

        try
        {
            ex.Data[ExceptionDataKeys.UnhandledExceptionSource] = exceptionSource;
            ex.Data[ExceptionDataKeys.IsApplicationClosing] = true;
            ex.Data[ExceptionDataKeys.ProcessPrivateBytes] = processPrivateBytes;
        }
        catch (Exception)
        { }

        try
        {
            Log.App.Fatal(ex, $"The WPF render thread ran out of memory. Application will be closed. Process private memory {processPrivateBytes / 1024 / 1024} MB.");
        }
        catch (Exception)
        { }

        // Flush before showing the blocking message box so a blocked MessageBox
        // cannot prevent queued error reports from leaving the process.
        FlushErrorReportsBeforeTermination();

        try
        {
            ShowFatalMessage($"{ProductInformation.ProductName} ran out of memory and must close. Restart {ProductInformation.ProductName} to continue.");
        }
        catch (Exception)
        { }

        // Reached even if the message was not shown. With the defaults, the message box is waited
        // on for at most two minutes before this call.
        TerminateProcess("The WPF render thread ran out of memory. Application will be closed");
    }

    private void FlushErrorReportsBeforeTermination()
    {
        try
        {
            FlushErrorReports(ErrorReportFlushTimeout);
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// Nothing is shown when startup dialogs are suppressed.
    /// </summary>
    private static void ShowNativeFatalMessage(string message)
    {
        if (StartupModel.SuppressStartupDialogs)
            return;

        // The box runs on its own background thread so the Join below can time out, and a
        // background thread does not keep the process alive.
        var messageBoxThread = new Thread(() =>
        {
            try
            {
                // HWND.NULL gives the box no owner window, and MB_TOPMOST with MB_SETFOREGROUND
                // keep it in front of other windows.
                Vanara.PInvoke.User32.MessageBox(Vanara.PInvoke.HWND.NULL,
                                                 message,
                                                 ProductInformation.ProductName,
                                                 Vanara.PInvoke.User32.MB_FLAGS.MB_OK | Vanara.PInvoke.User32.MB_FLAGS.MB_ICONERROR | Vanara.PInvoke.User32.MB_FLAGS.MB_SETFOREGROUND | Vanara.PInvoke.User32.MB_FLAGS.MB_TOPMOST);
            }
            catch (Exception)
            { }
        })
        {
            IsBackground = true,
            Name = "Render thread failure message"
        };

        messageBoxThread.Start();

        // Do not let a blocked message box keep the process alive forever after the fail-fast path.
        _ = messageBoxThread.Join(FatalMessageTimeout);
    }

    /// <summary>
    /// Matches by type plus either of two WPF composition frames in the stack trace text; an
    /// out-of-memory error raised elsewhere goes through the normal path.
    /// </summary>
    private static bool IsRenderThreadOutOfMemoryFault(Exception ex)
    {
        return ex is OutOfMemoryException &&
               ex.StackTrace is { } stackTrace &&
               (stackTrace.Contains("System.Windows.Media.Composition.DUCE.Channel.SyncFlush(", StringComparison.Ordinal) ||
                stackTrace.Contains("System.Windows.Interop.HwndTarget.UpdateWindowSettings(", StringComparison.Ordinal));
    }

    private static bool IsTouchInputOnDestroyedWindowFault(Exception ex)
    {
        return ex is Win32Exception win32Exception &&
               win32Exception.NativeErrorCode == ErrorInvalidWindowHandle &&
               ex.StackTrace is { } stackTrace &&
               stackTrace.Contains("MS.Internal.PointUtil.ScreenToClient(", StringComparison.Ordinal) &&
               stackTrace.Contains("System.Windows.Input.StylusWisp.WispLogic.PreProcessInput(", StringComparison.Ordinal);
    }

    private static bool IsTouchTooltipOnDestroyedWindowFault(Exception ex)
    {
        return ex is Win32Exception win32Exception &&
               win32Exception.NativeErrorCode == ErrorInvalidWindowHandle &&
               ex.StackTrace is { } stackTrace &&
               stackTrace.Contains("MS.Internal.PointUtil.ClientToScreen(", StringComparison.Ordinal) &&
               stackTrace.Contains("ConvexHull.ContainsMousePoint(", StringComparison.Ordinal) &&
               stackTrace.Contains("System.Windows.Controls.PopupControlService.OnMouseMove(", StringComparison.Ordinal) &&
               stackTrace.Contains("System.Windows.Input.StylusWisp.WispLogic.ProcessMouseMove(", StringComparison.Ordinal);
    }

    private static bool IsStylusCaptureOnClosingPopupFault(Exception ex)
    {
        // StartsWith on the trimmed trace requires ChangeStylusCapture to be the top frame, not
        // merely any frame.
        return ex is NullReferenceException &&
               ex.StackTrace is { } stackTrace &&
               stackTrace.TrimStart().StartsWith("at System.Windows.Input.StylusWisp.WispStylusDevice.ChangeStylusCapture(", StringComparison.Ordinal) &&
               stackTrace.Contains("System.Windows.Input.StylusWisp.WispLogic.PostProcessInput(", StringComparison.Ordinal);
    }

    /// <summary>
    /// Raised for each fault that passes the filters, with the source, the exception and whether
    /// the process is closing.
    /// </summary>
    public event FireCallbackDelegate UnhandledException;

    private void OnUnhandledException(ExceptionSource errorMailSubjectTag, Exception ex, bool isCrashing)
    {
        UnhandledException?.Invoke(errorMailSubjectTag, ex, isCrashing);
    }

    public delegate void FireCallbackDelegate(ExceptionSource errorMailSubjectTag, Exception ex, bool isCrashing);

    public bool DumpManagedExceptions { get; set; }

    /// <summary>
    /// Moves the dispatcher handler from any previously bound app to the new one; passing null only
    /// unhooks.
    /// </summary>
    public void BindToApp(Application app)
    {
        if (_app != null)
        {
            _app.Dispatcher.UnhandledException -= DispatcherOnUnhandledException;
        }

        _app = app;

        if (_app != null)
        {
            _app.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
        }
    }

    /// <summary>
    /// Registers dumps for a hanging main window, a memory commit threshold and native unhandled
    /// exceptions, all written to the dumps directory. The numeric arguments go to MiniDumpHelper
    /// unchanged.
    /// </summary>
    public void EnableDumpNativeExceptions()
    {
        _miniDumpHelper.RegisterDumpOnHangingMainWindow(_miniDumpsPaths, 3);
        _miniDumpHelper.RegisterDumpOnMemoryCommitThreshold(_miniDumpsPaths, 3000);
        _miniDumpHelper.RegisterDumpOnUnhandledException(_miniDumpsPaths);
    }
}
