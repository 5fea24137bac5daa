/*
 * Sets up process-wide error handling and the UI scheduler at startup. Exceptions left unhandled
 * on any thread, raised on the dispatcher, or never observed in tasks all go to
 * ErrorHandling.LogUnhandledException, which logs them, tells the user and ends the process. The
 * dispatcher's scheduler then becomes ReactiveUI's main-thread scheduler.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Builder;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Threads;
using Splat;

namespace LogSender;

public sealed partial class App
{
    public App()
    {
        InitializeComponent();

        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            ErrorHandling.LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");
        };

        DispatcherUnhandledException += (_, e) =>
        {
            ErrorHandling.LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
        };

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            ErrorHandling.LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
        };

        // This must run before the builder below, which reads ThreadingDiscipline.UiScheduler.
        ThreadingDiscipline.Initialize(Dispatcher.Thread.ManagedThreadId, new DispatcherScheduler(Dispatcher));

        RxAppBuilder.CreateReactiveUIBuilder()
            .WithMainThreadScheduler(ThreadingDiscipline.UiScheduler, registerAsyncCompletingConfigurations: true)
            .WithCoreServices()
            .BuildApp();
    }
}
