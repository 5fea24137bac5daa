// ReSharper disable RedundantUsingDirective
// ReSharper disable RedundantNameQualifier
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;
using Autofac;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Localization;
using MotionCatalyst.Logging;
using MotionCatalyst.Present;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Present.StudentWindow;
using MotionCatalyst.Present.Windows;
using MotionCatalyst.Settings;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Notifications;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Windows;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;
using TelnoRen.ViewModel.Licensing;
using TelnoRen.ViewModel.Windows;
using MelraLin.WpfFramework.Managers;
using MelraLin.WpfFramework.Controls;
// ReSharper restore RedundantUsingDirective
// ReSharper restore RedundantNameQualifier
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using Exception = System.Exception;
using SplashScreen = MotionCatalyst.Present.Windows.SplashScreen;

namespace MelraLin.App
{
    /// <summary>
    /// Drives the WPF side of the app's lifetime: the startup license check and its dialogs, the
    /// splash screen, the main GUI with its student screen shown modally, the database migration
    /// wait dialog, and the bounded work-session wind-down when the GUI closes.
    /// </summary>
    public sealed class GuiModel : IDisposable
    {
        /// <summary>
        /// Its dispatcher marshals every UI call in this class, and its MainWindow is set when the
        /// GUI window is created.
        /// </summary>
        private readonly System.Windows.Application _app;
        private readonly IApplicationModel _applicationModel;
        private readonly LicenseService _licenseService;
        private readonly ILicensedProductModel _productModel;
        private readonly WindowManager _windowManager;
        private readonly ISettingsModel _settingsModel;
        private readonly ISchedulers _schedulers;

        /// <summary>
        /// Set in the finally block, so a Dispose that throws part way still counts as done and a
        /// second call returns at once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Stays null until BindSystem runs; Dispose only unhooks and disposes it when it is set.
        /// </summary>
        private DatabaseMigrationVM _databaseMigrationVM;

        /// <summary>
        /// Replaced on each CreateGuiWindow call; it is disposed both when the GUI window closes
        /// and again in Dispose.
        /// </summary>
        private PressurePadNotificationRegistry _pressurePadNotifications;
        /// <summary>
        /// Feeds added and removed pressure pad devices into the registry above until it is
        /// disposed in Dispose.
        /// </summary>
        private IDisposable _pressurepadSubscriber;

        /// <summary>
        /// Set by ShowSplashScreen and cleared when the GUI window or the license dialog loads, or
        /// in Dispose.
        /// </summary>
        private SplashScreen _splashScreen;

        /// <summary>
        /// The productType argument is not read here; the splash title comes from
        /// ShowSplashScreen's own argument.
        /// </summary>
        public GuiModel(
            System.Windows.Application app,
            IApplicationModel applicationModel,
            LicenseService licenseService,
            ILicensedProductModel productModel,
            MotionCatalystLicense.LicenseProducts productType,
            ISettingsModel settingsModel,
            ISchedulers schedulers)
        {
            ArgumentNullException.ThrowIfNull(licenseService);

            _app = app ?? throw new ArgumentNullException(nameof(app));
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

            // The two assemblies are loaded by path from the app's base directory; a missing file
            // makes Assembly.LoadFrom throw and the constructor fails.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            Assembly.LoadFrom(Path.Combine(baseDir, "Xceed.Wpf.Toolkit.dll"));
            Assembly.LoadFrom(Path.Combine(baseDir, "MotionCatalyst.Present.dll"));

            // Must follow the loads above, because the theme URI it resolves points into one of
            // those assemblies.
            EnsureBaseThemeResourcesLoaded();

            // Sets a static default, so it affects DpiAwareWindow instances created after this
            // point, such as the splash, license, GUI and student windows.
            DpiAwareWindow.UserScalingFactorDefault = _settingsModel.Windows.WindowUserScaling;

            _windowManager = WindowManager.Instance;
        }

        /// <summary>
        /// Must be called before database migration can show its wait dialog, since the handler is
        /// only attached here.
        /// </summary>
        public void BindSystem(PersistenceModel persistenceModel)
        {
            ArgumentNullException.ThrowIfNull(persistenceModel);

            _databaseMigrationVM = new DatabaseMigrationVM(persistenceModel.DatabaseManager.MigrationManager);
            _databaseMigrationVM.ShowDialogAsWindow += DatabaseMigrationVMOnShowDialogAsWindow;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                // A local copy is closed in the posted callback, because the field is cleared
                // further down before that callback runs; BeginInvoke returns without waiting for
                // the close.
                var splashScreen = _splashScreen;
                splashScreen?.Dispatcher.BeginInvoke(()=>
                {
                    splashScreen.Close();
                    _splashScreen = null;
                });


                // Removing a handler that was never added leaves a C# event unchanged, so this is
                // fine when EnsureValidLicense never succeeded.
                _licenseService.RemoteVerificationChanged -= LicenseServiceOnRemoteVerificationChanged;

                if (_databaseMigrationVM is not null)
                {
                    _databaseMigrationVM.ShowDialogAsWindow -= DatabaseMigrationVMOnShowDialogAsWindow;
                    _databaseMigrationVM?.Dispose();
                    _databaseMigrationVM = null;
                }

                _splashScreen = null;
                _databaseMigrationVM = null;

                // Both are null-checked because they only exist after CreateGuiWindow has run.
                _pressurepadSubscriber?.Dispose();
                _pressurePadNotifications?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Gets whether the required license is valid.
        /// </summary>
        /// <remarks>The check and any required dialogs run on the UI thread.</remarks>
        public bool EnsureValidLicense()
        {
            // Returns true once the check has run and found a license; when none is found, the
            // exception thrown inside the delegate comes back out of Dispatcher.Invoke to the
            // caller, and false only means the UI thread shut down first.
            return CheckLicenseOnUiThread(
                _app.Dispatcher,
                () =>
                {
                    // showOnEval is true here, so at startup a trial license also brings up the
                    // license dialog, not only a missing or faulted one.
                    var check = ShowLicensingDialogIfEvalOrLicenseProblem(_licenseService, _windowManager, showOnEval: true);

                    if (!check.HasValue)
                        throw new SCNoLicenseException("No valid license.");

                    Log.Model.Info("License is valid.");
                    // Subscribed only after a successful check, so later remote verification
                    // changes rerun the check without forcing the dialog for a trial.
                    _licenseService.RemoteVerificationChanged += LicenseServiceOnRemoteVerificationChanged;
                });
        }

        /// <summary>
        /// Runs the license check on the UI thread.
        /// </summary>
        /// <returns>Whether the UI thread ran the check, as seen in <see cref="TryInvokeOnUiThread"/>.</returns>
        internal static bool CheckLicenseOnUiThread(Dispatcher dispatcher, Action checkLicense)
        {
            return TryInvokeOnUiThread(dispatcher, checkLicense);
        }

        /// <summary>
        /// Shows the GUI window for the next session, on the UI thread.
        /// </summary>
        public void ShowGui(TelnoRenVM vm, IPressurePadDevicesModel pressurePadDevicesModel, IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel, IObservable<bool> launchpadDriverMismatch = null)
        {
            // Off the UI thread the method re-enters itself through a blocking invoke, so the
            // caller waits until the GUI has closed; if the dispatcher already shut down, nothing
            // is shown.
            if (!_app.Dispatcher.CheckAccess())
            {
                TryInvokeOnUiThread(
                    _app.Dispatcher,
                    () => ShowGui(vm, pressurePadDevicesModel, deviceCalibrationAggregatorModel, launchpadDriverMismatch));
                return;
            }

            // Disposed when the method returns, after RequestExit has been called with its window.
            using var guiWindow = CreateGuiWindow(vm, pressurePadDevicesModel, deviceCalibrationAggregatorModel, launchpadDriverMismatch);

            // Assigned in the Loaded handler and read in the Closing handler; it stays null if the
            // GUI closes before it loads.
            WindowManagerWindow<PleaseWaitForJobsDialog, IPleaseWaitForJobsDialogVM> pleaseWaitForJobsDialog = null;

            using (var studentScreenWindow = _windowManager.CreatePrimaryWindow<FeedbackScreenWindow, IFeedbackScreenVM>(vm.FeedbackScreen, WindowProperties.StudentScreen))
            {
                studentScreenWindow.Window.Init(_settingsModel.Windows);

                // An exit requested before the GUI is shown lets the student window close and
                // returns, so neither ShowDialog nor RequestExit runs; both windows are still
                // disposed by their using statements.
                if (_applicationModel.ExitRequested)
                {
                    studentScreenWindow.Window.AllowClose();
                    return;
                }

                // Clears the synchronization context of the current thread before the modal loop
                // starts, so code that reads SynchronizationContext.Current right after this sees
                // null.
                SynchronizationContext.SetSynchronizationContext((SynchronizationContext)null);

                var w = guiWindow.Window;

                // The wait-for-jobs dialog is created only once the main window has loaded, as a
                // child of that window.
                w.Loaded += (sender, _) =>
                {
                    //  ReSharper disable once AccessToDisposedClosure
                    pleaseWaitForJobsDialog =
                        _windowManager.CreateChildWindow<PleaseWaitForJobsDialog, IPleaseWaitForJobsDialogVM>((Window)sender,
                            vm.PleaseWaitForJobsDialogVM);
                };

                // Closing the main window also closes the student screen and the wait dialog;
                // AllowClose is called before each Close of the student screen in this class.
                w.Closing += (c, d) =>
                {
                    //  ReSharper disable once AccessToDisposedClosure
                    studentScreenWindow.Window.AllowClose();
                    studentScreenWindow.Window.Close();
                    pleaseWaitForJobsDialog?.Window.Close();
                };

                //
                //  This waits for the window to exit.
                //
                _applicationModel.SetApplicationState(ApplicationState.Started);
                // ShowDialog runs a nested message loop and returns only after the main window has
                // closed.
                guiWindow.ShowDialog();

                studentScreenWindow.Window.AllowClose();
                // With the 3 s bound, the wind-down waits at most about 3 s for the end-session
                // task and another 3 s for pending work; the returned task is not awaited here.
                EndWorkSessionForExit(vm.WorkModel, TimeSpan.FromSeconds(3), TimeProvider.System);
            }

            _applicationModel.RequestExit(guiWindow.Window);
        }

        /// <summary>
        /// Runs delegate on the UI thread.
        /// </summary>
        /// <remarks>
        /// When the dispatcher already shut down before the request gets through, the delegate never runs and
        /// this returns <see langword="false"/>.
        /// </remarks>
        internal static bool TryInvokeOnUiThread(Dispatcher dispatcher, Action action)
        {
            // The flag tells a cancellation that happened before the delegate started apart from
            // one thrown by the delegate itself.
            var started = false;
            try
            {
                // Called on the dispatcher's own thread, Invoke runs the delegate inline; from
                // another thread it blocks until the delegate has finished.
                dispatcher.Invoke(() =>
                {
                    started = true;
                    action();
                });
                // Exceptions thrown by the action come back out of Invoke and are not caught
                // below.
                return true;
            }
            catch (OperationCanceledException e) when (!started && dispatcher.HasShutdownStarted)
            {
                Log.App.Warn(
                    e,
                    "The UI thread shut down before a call to it could run. The app is closing.");
                // The filter matches only when the delegate never started and shutdown is under
                // way, so an OperationCanceledException raised inside action still propagates.
                return false;
            }
        }

        /// <summary>
        /// Ends the work session for the exit, and waits a bounded time for the work model to finish.
        /// </summary>
        /// <returns>The end-session task for a late fault to be logged on, or a completed task.</returns>
        internal static Task EndWorkSessionForExit(IWorkModel workModel, TimeSpan timeout, TimeProvider timeProvider)
        {
            // Stays a completed task unless the end-session wait times out.
            var endSession = Task.CompletedTask;

            try
            {
                var endSessionTask = workModel.EndWorkSessionAsync(true);
                // With a 3 s timeout, a session that takes 5 s gives false here after 3 s, and the
                // task keeps running.
                if (!WaitForExit(endSessionTask, timeout, timeProvider))
                {
                    Log.App.Warn(
                        $"Ending the work session did not finish within {timeout.TotalSeconds:0.#} s. The app exits without waiting for it.");
                    // The continuation observes the abandoned task so a later fault is logged, not
                    // lost; ExecuteSynchronously runs it on the thread that completes the task.
                    endSession = endSessionTask.ContinueWith(
                        LogLateEndWorkSessionFault,
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
                }
            }
            catch (Exception ex)
            {
                // Catches a synchronous throw from EndWorkSessionAsync and a fault rethrown by the
                // wait, which Task.Wait wraps in an AggregateException, hence the Unwrap.
                Log.App.Error(Unwrap(ex), "Ending the work session failed during exit");
            }

            try
            {
                // Runs whether or not the first wait succeeded, with its own full timeout; its
                // result is ignored.
                WaitForExit(workModel.BusyTask, timeout, timeProvider);
            }
            catch (Exception ex)
            {
                Log.App.Error(Unwrap(ex), "Waiting for pending work failed during exit");
            }

            return endSession;
        }

        /// <summary>
        /// Waits for a task to finish within a bound.
        /// </summary>
        /// <returns>Whether the task finished before the wait was called off.</returns>
        private static bool WaitForExit(Task task, TimeSpan timeout, TimeProvider timeProvider)
        {
            // The source cancels itself once the timeout has elapsed on the given TimeProvider, so
            // the clock used for the bound comes from the caller.
            using var cancelWait = new CancellationTokenSource(timeout, timeProvider);

            try
            {
                // A faulted or cancelled task makes Wait throw an AggregateException, which is not
                // caught here and reaches the caller.
                task.Wait(cancelWait.Token);
                return true;
            }
            catch (OperationCanceledException) when (cancelWait.IsCancellationRequested)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs a fault on an end session the exit wait has given up on.
        /// </summary>
        private static void LogLateEndWorkSessionFault(Task endSession)
        {
            // Tasks that ended successfully or were cancelled log nothing.
            if (!endSession.IsFaulted)
                return;

            // Task.Exception is always an AggregateException, so a single fault is unwrapped to
            // its real type before being checked.
            var exception = Unwrap(endSession.Exception);

            // A disposed-scope fault after the exit is logged at Info rather than as an error.
            if (IsFromADisposedLifetimeScope(exception))
            {
                Log.App.Info(
                    exception,
                    "Ending the work session stopped after the exit wait, " +
                    "because its Autofac lifetime scope was already disposed");

                return;
            }

            Log.App.Error(exception, "Ending the work session failed after the exit wait");
        }

        /// <summary>
        /// Gets whether the fault is an <see cref="ObjectDisposedException"/> thrown by a disposed Autofac lifetime scope.
        /// </summary>
        private static bool IsFromADisposedLifetimeScope(Exception fault)
        {
            // TargetSite is the method that threw; only an exact match on LifetimeScope counts, so
            // a null TargetSite or a throw from any other type gives false.
            return fault is ObjectDisposedException
                && fault.TargetSite?.DeclaringType == typeof(Autofac.Core.Lifetime.LifetimeScope);
        }

        /// <summary>
        /// Unwraps a single-inner aggregate, which is what a blocking wait adds around a faulted task.
        /// </summary>
        private static Exception Unwrap(Exception e)
        {
            // An aggregate holding one inner exception gives that inner one; an aggregate with two
            // or more, or any other exception, is returned unchanged; only one level is unwrapped.
            return e is AggregateException { InnerExceptions.Count: 1 } aggregateException
                ? aggregateException.InnerExceptions[0]
                : e;
        }

        public void ShowSplashScreen(MotionCatalystLicense.LicenseProducts productType)
        {
            // Off the UI thread the call is posted and returns at once, without waiting for the
            // splash to appear.
            if (!_app.Dispatcher.CheckAccess())
            {
                _app.Dispatcher.BeginInvoke(() => { ShowSplashScreen(productType); });
                return;
            }

            // A splash that is missing or not loaded yet is replaced with a new window.
            if (_splashScreen is null || !_splashScreen.IsLoaded)
            {
                _splashScreen = new SplashScreen();
            }

            try
            {
                // An already visible splash is left alone and the title is not changed.
                if (_splashScreen.IsVisible)
                {
                    return;
                }
            }
            catch (InvalidOperationException)
            {
                // When IsVisible throws InvalidOperationException, a fresh splash window replaces
                // the one in the field.
                _splashScreen = new SplashScreen();
            }

            // Kept as the title for the Unknown case.
            var name = "MelraLin";

            // Each named product sets its title and jumps into the Unknown case, which shows the
            // window; any other enum value throws.
            switch (productType)
            {
                case MotionCatalystLicense.LicenseProducts.MotionCatalyst:
                    name = "MotionCatalyst";
                    goto case MotionCatalystLicense.LicenseProducts.Unknown;
                case MotionCatalystLicense.LicenseProducts.TelnoRen:
                    name = "TelnoRen";
                    goto case MotionCatalystLicense.LicenseProducts.Unknown;
                case MotionCatalystLicense.LicenseProducts.Torbetro:
                    name = "Torbetro";
                    goto case MotionCatalystLicense.LicenseProducts.Unknown;
                case MotionCatalystLicense.LicenseProducts.Unknown:
                    try
                    {
                        _splashScreen.Title = name;
                        _splashScreen.Show();
                    }
                    catch (InvalidOperationException e)
                    {
                        // The failure is logged at Debug and the method returns normally.
                        Log.General.Debug(e, $"Splash screen was closed before Show() could be called");
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(productType), productType, null);
            }
        }

        /// <summary>
        /// Raised by the migration view model; the blocking invoke returns once the dialog is
        /// shown, not when it closes, because Show is used rather than ShowDialog.
        /// </summary>
        private void DatabaseMigrationVMOnShowDialogAsWindow(IPleaseWaitDialogVM vm)
        {
            TryInvokeOnUiThread(_app.Dispatcher, () =>
            {
                var mainWindow = _app.MainWindow;
                WindowManagerWindow<PleaseWaitDialog, IPleaseWaitDialogVM> managedWindow;

                // With a main window set, the dialog becomes its child; before the GUI exists it
                // opens as a standalone primary window.
                if (mainWindow != null)
                {
                    managedWindow = _windowManager.CreateChildWindow<PleaseWaitDialog, IPleaseWaitDialogVM>(
                        mainWindow,
                        vm);
                }
                else
                {
                    managedWindow = _windowManager.CreatePrimaryWindow<PleaseWaitDialog, IPleaseWaitDialogVM>(
                        vm);
                }

                // Nothing else holds the wrapper, so it is disposed when its window closes.
                managedWindow.Window.Closed += (_, _) => { managedWindow.Dispose(); };
                managedWindow.Show();
            });
        }

        private async Task DoSilentHardwareCalibrationAsync(
            IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel)
        {
            Log.Collect.Info($"Trying to calibrate devices silently on startup.");

            // A failure here is not caught; it reaches the ForgetAsync handler of the Loaded task
            // that calls this.
            var calibrationResult = await deviceCalibrationAggregatorModel.CalibrateAsync(true);

            // Every result is only logged, and no result ends the startup.
            switch (calibrationResult.Result)
            {
                case CalibrationEndedResult.Success:
                    Log.Collect.Info(
                        $"Calibrated the sensor plates on startup.");
                    break;

                case CalibrationEndedResult.Skipped:
                    Log.Collect.Info(
                        $"No sensor plate needed calibration on startup.");
                    break;

                case CalibrationEndedResult.AutoFailedSilentlyOnUnableToDetectLoad:
                    Log.Collect.Info(
                        $"Startup calibration skipped: a sensor plate has no valid stored zero level, " +
                        $"so load on it cannot be detected. The user is asked to calibrate when capture starts.");
                    break;

                case CalibrationEndedResult.LoadDetected:
                    Log.Collect.Info(
                        $"Startup calibration skipped: load was detected on a sensor plate. " +
                        $"The user is asked to calibrate when capture starts.");
                    break;

                default:
                    Log.Collect.Warn($"Startup calibration failed [{calibrationResult.Result}].");
                    break;
            }
        }

        /// <summary>
        /// The response is not read; the check is posted to the UI thread, and the event handler
        /// returns without waiting.
        /// </summary>
        private void LicenseServiceOnRemoteVerificationChanged(Response response)
        {
            _app.Dispatcher?.BeginInvoke(() =>
            {
                // showOnEval is false, so a valid trial alone does not reopen the dialog here.
                var check = ShowLicensingDialogIfEvalOrLicenseProblem(_licenseService, _windowManager, false);

                if (!check.HasValue)
                {
                    // With no valid license after the dialog, the app is asked to exit, with this
                    // object as the sender.
                    _applicationModel.RequestExit(this);
                }
            });
        }

        /// <summary>
        /// Gets if the license is an eval and shows the license dialog if showOnEval is true and the license is an eval.
        /// </summary>
        private MotionCatalystLicense.LicenseType? ShowLicensingDialogIfEvalOrLicenseProblem(
            LicenseService licensingService, WindowManager windowManager, bool showOnEval)
        {
            try
            {
                // True when the service reports any of these warning states, even if IsValid is
                // true.
                var licenseFaulted = new[]
                {
                    LicenseInfoStatesEnum.WarnInvalidLicense, LicenseInfoStatesEnum.WarnLicenseServerUnreachable,
                    LicenseInfoStatesEnum.WarnIllegalVersionState,
                    LicenseInfoStatesEnum.WarnProductNotSupported, LicenseInfoStatesEnum.WarnLicenseExpiredState,
                    LicenseInfoStatesEnum.WarnNoLicenseInstalled
                }.Contains(LicenseService.GetLicenseState(licensingService));

                // && binds tighter than ||, so a trial opens the dialog only when showOnEval is
                // set; an invalid or faulted license always opens it.
                if ((showOnEval && licensingService.IsTrial() || !licensingService.IsValid()) || licenseFaulted)
                {
                    // This error message comes before the license dialog and does not replace it.
                    if (licensingService.HasInstalledLicense() && !licensingService.HasActivities())
                    {
                        Log.Licensing.Error("The license has no activities to start the application.");
                        MessageDialog.Current.ShowErrorDialog("License outdated", "The license has no activities to start the application. Please contact support.");
                    }

                    // The view model and window are disposed at the end of this block, after the
                    // modal dialog has closed.
                    using var licenseDialogVm = new LicenseDialogVM(licensingService, _productModel, _applicationModel);
                    using var window =
                        windowManager.CreatePrimaryWindow<LicenseDialog, ILicenseDialogVM>(licenseDialogVm,
                            new WindowProperties { WindowStartupLocation = WindowStartupLocation.CenterScreen });

                    // Closes the splash once the license dialog has loaded.
                    window.Window.Loaded += OnWindowOnLoaded;
                    window.ShowDialog();
                }

                // Validity is read again after the dialog, since the dialog may have changed the
                // license; null means no valid license.
                return licensingService.IsValid()
                    ? licensingService.LicenseInformation.Type
                    : default(MotionCatalystLicense.LicenseType?);
            }
            catch (LicenseConfigurationException e)
            {
                // Only configuration errors turn into null here; any other exception propagates to
                // the caller.
                Log.App.Error(e, "There is a license configuration error in the application");

                return default(MotionCatalystLicense.LicenseType?);
            }
        }

        private WindowManagerWindow<TelnoRenMainGui, ITelnoRenVM> CreateGuiWindow(ITelnoRenVM viewModel,
            IPressurePadDevicesModel pressurePadDevicesModel,
            IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel,
            IObservable<bool> launchpadDriverMismatch)
        {
            var toReturn = _windowManager
                .CreatePrimaryWindow<TelnoRenMainGui, ITelnoRenVM>(viewModel);

            toReturn.Window.Init(_settingsModel);

            // Setting MainWindow lets the migration dialog open as a child of the GUI.
            _app.MainWindow = toReturn.Window;

            var forcePlateNotification = new CalibrationNotificationForcePlate(deviceCalibrationAggregatorModel);

            _pressurePadNotifications = new PressurePadNotificationRegistry(MessageDialog.Current, _schedulers.Default);
            // The true argument makes the remove action also run for the items still held when the
            // subscription is disposed.
            _pressurepadSubscriber = pressurePadDevicesModel.Devices.Connect()
                .OnItemAdded(_pressurePadNotifications.Add)
                .OnItemRemoved(_pressurePadNotifications.Remove, true)
                .Subscribe();

            // The driver warning exists only when a mismatch observable was passed in.
            var launchpadDriverNotification = launchpadDriverMismatch == null
                ? null
                : new LaunchpadDriverWarningNotification(
                    launchpadDriverMismatch, MessageDialog.Current, _schedulers.Default, LocalizationService.Instance);

            // Runs once the window has loaded: the splash closes and the driver warning starts on
            // the UI thread, then the rest moves to a background task.
            toReturn.Window.Loaded += (_, _) =>
            {
                _splashScreen?.Close();
                _splashScreen = null;

                launchpadDriverNotification?.Init();

                Task.Run(async () =>
                {
                    // From here on, remote verification changes no longer trigger the license
                    // recheck subscribed in EnsureValidLicense.
                    _licenseService.RemoteVerificationChanged -= LicenseServiceOnRemoteVerificationChanged;

                    forcePlateNotification.Init();

                    // Any exception from the notification setup or the calibration ends up in the
                    // handler passed to ForgetAsync.
                    await DoSilentHardwareCalibrationAsync(deviceCalibrationAggregatorModel);
                }).ForgetAsync((e) =>
                {
                    Log.App.Error(e, "Error in handler of Loaded event.");
                });
            };

            // The device subscription is not disposed here; that happens in Dispose.
            toReturn.Window.Closed += (_, _) =>
            {
                forcePlateNotification.Dispose();
                launchpadDriverNotification?.Dispose();
                _pressurePadNotifications.Dispose();
            };

            return toReturn;
        }

        private void OnWindowOnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaches itself, so the splash is closed on the first load of the window only.
            _splashScreen?.Close();
            _splashScreen = null;
            ((Window)sender).Loaded -= OnWindowOnLoaded;
        }


        /// <summary>
        /// Reads Application.Current, not the stored app, and only checks the top-level merged
        /// dictionaries, matching their source path without regard to case.
        /// </summary>
        private static void EnsureBaseThemeResourcesLoaded()
        {
            var alreadyLoaded = Application.Current.Resources.MergedDictionaries.Any(d =>
                d.Source?.OriginalString.Equals(
                    "/MotionCatalyst.Present;component/themes/generic.xaml",
                    StringComparison.OrdinalIgnoreCase) ?? false);

            if (alreadyLoaded)
                return;

            // Fallback if GUI plugin DLL was not loaded by IOC yet.
            if (Application.LoadComponent(new Uri(
                    "MotionCatalyst.Present;component/themes/generic.xaml",
                    UriKind.Relative)) is ResourceDictionary baseTheme)
            {
                // Added as the last merged dictionary, so its keys are looked up before those of
                // the earlier merged dictionaries.
                Application.Current.Resources.MergedDictionaries.Add(baseTheme);
            }
        }
    }
}
