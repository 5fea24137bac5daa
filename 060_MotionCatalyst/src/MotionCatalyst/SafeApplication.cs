/*
 * Routes unhandled exceptions from the AppDomain, from unobserved tasks and, after BindToApp, from
 * the WPF dispatcher into HandleUnhandledException. That method fail-fasts on render-thread
 * failures and silently drops socket errors. For other exceptions it tags the exception's Data,
 * logs process memory, optionally writes a minidump through the procdump helper, and raises
 * UnhandledException. Dispose detaches every handler, and it is safe to call more than once.
 * EnableDumpNativeExceptions registers extra procdump triggers that write to the same dump
 * directory.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MelraLin.Utils.NetFx.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;

namespace MotionCatalyst
{
    public sealed class SafeApplication : IDisposable
    {
        private Application _app;
        private readonly MiniDumpHelper _miniDumpHelper;
        private readonly DirectoryInfo _miniDumpsPaths;

        private bool _isDisposed;

        public SafeApplication(DirectoryInfo miniDumpsPaths, FileInfo procdumpFileInfo)
        {
            // procdump.exe comes from https://docs.microsoft.com/en-us/sysinternals/downloads/procdump
            if (miniDumpsPaths == null) throw new ArgumentNullException("miniDumpsPaths");
            _miniDumpsPaths = miniDumpsPaths;
            if (procdumpFileInfo == null)
            {
                throw new ArgumentNullException("procdumpFileInfo");
            }
            else
            {
                _miniDumpHelper = new MiniDumpHelper(procdumpFileInfo);
            }
            AppDomain.CurrentDomain.UnhandledException += AppDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Refresh makes the existence checks read the current disk state rather than values
            // cached when the FileInfo or DirectoryInfo was created.
            procdumpFileInfo.Refresh();
            procdumpFileInfo.AssertExists();

            _miniDumpsPaths.Refresh();
            if (!_miniDumpsPaths.Exists)
                _miniDumpsPaths.Create();
        }

        public void Dispose()
        {
            // The flag is set in finally, so a second Dispose is a no-op even if unsubscribing
            // threw.
            if (_isDisposed) return;

            try
            {
                TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
                if (_app != null)
                    _app.Dispatcher.UnhandledException -= DispatcherOnUnhandledException;
                AppDomain.CurrentDomain.UnhandledException -= AppDomainOnUnhandledException;
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var ex = unobservedTaskExceptionEventArgs.Exception;
            // Marking the exception observed stops the runtime from escalating it further. Such
            // exceptions are reported with isCrashing false.
            unobservedTaskExceptionEventArgs.SetObserved();
#pragma warning disable CA2012
            HandleUnhandledException(ExceptionSource.TaskScheduler, ex, false);
#pragma warning restore
        }

        private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;
            // Handled is set before the call, so !e.Handled is always false. Dispatcher exceptions
            // are therefore reported as non-crashing, and the application keeps running.
            e.Handled = true;
            
            HandleUnhandledException(ExceptionSource.Dispatcher, ex, !e.Handled);
        }

        private void AppDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            // IsTerminating is true when the runtime will end the process after this event.
            HandleUnhandledException(ExceptionSource.AppDomain, ex, e.IsTerminating);
        }

        /// <summary>
        /// Keys for the entries written into Exception.Data, so subscribers can read where the
        /// exception came from and whether the app was closing.
        /// </summary>
        private static class ExceptionDataKeys
        {
            public const string UnhandledExceptionSource = "UnhandledExceptionSource";
            public const string IsApplicationClosing = "IsApplicationClosing";
        }

        public enum ExceptionSource
        {
            AppDomain,
            Dispatcher,
            TaskScheduler,
            MainThread
        }

        /// <summary>
        /// This method is public so callers can report exceptions themselves, for example with
        /// ExceptionSource.MainThread.
        /// </summary>
        public void HandleUnhandledException(ExceptionSource exceptionSource, Exception ex, bool isCrashing)
        {
            // Something weird can happen to the thread that performs the rendering,
            // typically due to insufficient/corrupted memory, blown reserved focus/render memory etc.
            // In this (un)fortunate case, the dispatcher is probably no longer functioning and we must restart process forcibly.
            switch(ex)
            {
                // This renderthread has witnessed an execution failure and if preserved, will
                // lead to an unrecoverable situation.
                case COMException when ex.Message.Contains("UCEERR_RENDERTHREADFAILURE"):
                // Both cases are matched by message text and share one body.
                case Win32Exception when ex.Message.Contains("Invalid handle"):
                    Log.App.Error(ex, "Encountered a WPF render thread failure. Application will be closed");
                    // FailFast ends the process at once, without running finally blocks or later
                    // handlers, so the return is not reached.
                    Environment.FailFast("Encountered a WPF render thread failure. Application will be closed");
                    return;
            }

            // If the exception is related to a Socket connection not working, we just return
            if( ex is SocketException || ex.GetInnerExceptions().OfType<SocketException>().Any())
                return;            

            // Existing Data entries with these keys are overwritten when the same exception is
            // handled twice.
            ex.Data[ExceptionDataKeys.UnhandledExceptionSource] = exceptionSource;
            ex.Data[ExceptionDataKeys.IsApplicationClosing] = isCrashing;

            var exString = ex.StackTrace;
            try
            {
                using (var process = System.Diagnostics.Process.GetCurrentProcess())
                {
                    // 1048576 is 1024 * 1024, so integer division gives whole mebibytes. For
                    // example, 524288000 bytes logs "500 Mb".
                    Log.App.Info($"{process.PrivateMemorySize64 / 1048576} Mb");
                }

                try
                {
                    // A dump failure is swallowed so that subscribers are still notified.
                    if (DumpManagedExceptions)
                        _miniDumpHelper?.DumpUnhandledException(_miniDumpsPaths);
                }
                catch (Exception)
                {
                }

                // The outer catch swallows failures from logging and from subscribers, so nothing
                // escapes back into the runtime's exception events.
                OnUnhandledException(exceptionSource, ex, isCrashing);
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// True to record all exceptions in Minidump format.
        /// </summary>
        public bool DumpManagedExceptions { get; set; }

        public delegate void FireCallbackDelegate(ExceptionSource errorMailSubjectTag, Exception ex, bool isCrashing);

        public event FireCallbackDelegate UnhandledException;

        private void OnUnhandledException(ExceptionSource errorMailSubjectTag, Exception ex, bool isCrashing)
        {
           // Subscribers run synchronously on the thread that reported the exception.
           UnhandledException?.Invoke(errorMailSubjectTag, ex, isCrashing);
        }

        public void BindToApp(Application app)
        {
            // Detaching from the previous application first prevents double handling when
            // rebinding. Passing null only detaches.
            if (_app != null)
                _app.Dispatcher.UnhandledException -= DispatcherOnUnhandledException;
            _app = app;
            if (_app != null)
                _app.Dispatcher.UnhandledException += DispatcherOnUnhandledException;
        }

        public void EnableDumpNativeExceptions()
        {
            // All three triggers write into the dump directory created by the constructor.
            _miniDumpHelper.RegisterDumpOnHangingMainWindow(_miniDumpsPaths, 3);
            _miniDumpHelper.RegisterDumpOnMemoryCommitThreshold( _miniDumpsPaths, 3*1000);
            _miniDumpHelper.RegisterDumpOnUnhandledException(_miniDumpsPaths);
        }
    }
}
