/*
 * Runs the desktop application's startup and its error reporting. StartAsync checks for another
 * instance on the same data directory and loads the theme on the UI thread. It then listens for
 * commands from later instances, routes log events to the Sentry reporter and prepares the
 * folders. Next it builds nested Autofac scopes, SingleInstance then RunApp, which are disposed
 * inner first when the run ends. Settings are resolved, the language and dump options applied and
 * the settings migrated before the license check and RunApplicationAsync start. Unhandled
 * exceptions reach OnUnhandledException, which logs them and shows a dialog unless the exception
 * is marked or headless mode is on.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Firebase.Analytics.Dotnet.Sdk;
using Firebase.Analytics.Dotnet.Sdk.Models;
using Humanizer;
using MelraLin.App.Exceptions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.ErrorReporting;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.ML.Base;
using MelraLin.Win32;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Localization;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst;
using MotionCatalyst.Logging;
using MotionCatalyst.Present;
using MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Migration;
using MotionCatalyst.Settings.Program;
using Quartz;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model;
using TelnoRen.Model.Analytics.Telemetry;
using TelnoRen.Model.DataSharing.Jobs;
using TelnoRen.Model.Import.AutoImport;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.Import.AutoImport;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Model.Windows;
using TelnoRen.Model.Workflow;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Network;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Windows;
using StringIfNotFormattableStringAdapter = MotionCatalyst.Logging.StringIfNotFormattableStringAdapter;

using MelraLin.App.Installation;

using DirectoryInfoExtensions = MelraLin.Utils.Extensions.DirectoryInfoExtensions;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;
using Task = System.Threading.Tasks.Task;
// The application scope registers 008's FileDeleteHelper (ApplicationConfiguration).
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using FileSystemCleaningUtils = MelraLin.MotionCatalyst.Services.Files.FileSystemCleaningUtils;

namespace MelraLin.App;

public sealed partial class StartupModel : IDisposable
{
    /// <summary>
    /// Key put into an exception's Data by MarkExceptionToSuppressUnhandledExceptionErrorDialog.
    /// NotifyUserAboutError checks for this key and skips the dialog when it is present.
    /// </summary>
    private const string SuppressUnhandledExceptionErrorDialogKey = "TelnoRen.SuppressUnhandledExceptionErrorDialog";
    /// <summary>
    /// Read once when the type is initialised. Only the exact values "1" and "true" turn headless
    /// mode on, so "TRUE" or "yes" leave dialogs and Firebase registration enabled.
    /// </summary>
    internal static readonly bool SuppressStartupDialogs = Environment.GetEnvironmentVariable("MC_HEADLESS") is "1" or "true";
    /// <summary>
    /// Passed together with the API secret and the machine identifier as the Firebase credentials
    /// in ConfigureRunAppDependencies.
    /// </summary>
    const string FirebaseAnalyticsAppId = "YOUR_FIREBASE_APP_ID";
    const string FirebaseAnalyticsApiSecret = "YOUR_FIREBASE_API_SECRET";

    // Upper bound for the analytics registration during startup.
    static readonly TimeSpan FirebaseRegisterTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Supplies every folder used here: settings, data, database, temp, logs, students, bin and the
    /// hardware report file.
    /// </summary>
    readonly IApplicationPaths _applicationPaths;
    readonly IFileDeleteHelper _fileDeleteHelper;
    /// <summary>
    /// Handed to ProductModel and to LicenseService when their scopes are built.
    /// </summary>
    readonly MotionCatalystLicense.LicenseProducts _productType;
    /// <summary>
    /// Created in the constructor so that crashes during startup can already be reported. It is
    /// disposed in Dispose.
    /// </summary>
    readonly SentryErrorReporter _errorReporter;
    /// <summary>
    /// Assigned only once the RunApp scope exists. Until then Dispose skips it and Sentry reports
    /// carry no license information.
    /// </summary>
    private LicenseService? _licenseService;
    readonly SafeApplication _safeApplication;
    private ISettingsModel? _settingsModel;
    /// <summary>
    /// Service that listens for commands from second instances trying to open database files.
    /// Only started when we are the primary instance.
    /// </summary>
    private InstanceCommunicationService? _instanceCommunicationService;

    private TakeLoadService? _takeLoadService;

    /// <summary>
    /// Makes Dispose run its body once. Any later call returns at once.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Only ever set to true. Once set, every later Sentry report is tagged with Exiting=true.
    /// </summary>
    private bool _exitRequested = false;

    /// <summary>
    /// Splitting on both characters with RemoveEmptyEntries turns "a\r\nb" into just "a" and "b",
    /// with no blank entries between them.
    /// </summary>
    private static readonly char[] NewLineSeparators = { '\r', '\n' };

    // Upper bounds for waiting on background work during shutdown.
    static readonly TimeSpan JobShutdownTimeout = TimeSpan.FromSeconds(15);
    static readonly TimeSpan LessonSaveShutdownTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Arguments are checked in order, so a null safeApplication throws before applicationPaths is
    /// looked at. The unhandled-exception handler is attached here and detached again in Dispose.
    /// </summary>
    public StartupModel(SafeApplication safeApplication, IApplicationPaths applicationPaths, ILifetimeScope appLifeTimeScope, MotionCatalystLicense.LicenseProducts productType) {
      _safeApplication = safeApplication ?? throw new ArgumentNullException(nameof(safeApplication));
      _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
      _productType = productType;
      // The Sentry rate limit is stored under the settings folder. The environment is Development
      // for development builds and Production otherwise.
      _errorReporter = new(
          new SentryErrorReporterLimit(applicationPaths.SettingsDir),
          ProductInformation.IsDevelopmentVersion ? SentryEnvironmentEnum.Development : SentryEnvironmentEnum.Production);
      _fileDeleteHelper = appLifeTimeScope.Resolve<IFileDeleteHelper>();

      _safeApplication.UnhandledException += OnUnhandledException;
    }

    /// <summary>
    /// Disposal order is: license service, instance listener, error reporter, then the handler is
    /// detached and SafeApplication disposed. The flag is set in finally, so a second call returns
    /// early even if the first one threw.
    /// </summary>
    public void Dispose() {
      if (_isDisposed) {
        return;
      }

      try {
        _licenseService?.Dispose();

        _instanceCommunicationService?.Dispose();
        _errorReporter?.Dispose();
        _safeApplication.UnhandledException -= OnUnhandledException;
        _safeApplication.Dispose();
      }
      finally {
        _isDisposed = true;
      }
    }

    [STAThread]
    public async Task StartAsync(ILifetimeScope applicationComponents)
    {
      try {
        // The name combines the install product name with the data directory. Two instances count
        // as duplicates only when they use the same data directory.
        using var singleInstanceApp = new SingleInstanceProcess(ProductInformation.OldInstallProductName + _applicationPaths.DataDir?.ToString());
        
        // If this is not the only instance, we need to reconfigure logging to use a different suffix
        // so that the two instances don't clobber each other's log files
        if (!singleInstanceApp.IsOnlyInstance) {
          // Must run before anything else logs. Otherwise the second instance would write into the
          // primary instance's log files.
          ReconfigureLoggingForSecondInstance(applicationComponents);
        }
        
        // Registers services that outlive the RunApp scope. Assembly scanning picks up every type
        // whose name ends in Model, Service or Factory. PreserveExistingDefaults keeps an earlier
        // registration as the default when a scanned type exposes the same service.
        var singleInstanceScope = applicationComponents.BeginLifetimeScope("SingleInstance", builder => {
          builder.Register<IProductModel>(_ => new ProductModel(_productType))
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

          builder.RegisterAssemblyTypes(typeof(UniqueMachineIDService).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) || t.Name.EndsWith("Service", StringComparison.Ordinal) || t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();

          builder.RegisterAssemblyTypes(typeof(LicenseService).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) || t.Name.EndsWith("Service", StringComparison.Ordinal) || t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();
        });
        
        try {
          // Disposed when the enclosing try ends, which comes after both lifetime scopes have been
          // disposed.
          using var asyncApp = new AsyncApp(_safeApplication);
          var app = await asyncApp.StartAsync();

          // Initialize ThemeManager dictionaries to dispatcher thread after app exists and async app has started (so required threads have been established)
          await await app.Dispatcher.InvokeAsync(async () => {
            await ThemeManager.SetProductModelAsync(singleInstanceScope.Resolve<IProductModel>());
            LoadBaseThemeResources();
          });

          // Get ImportTakeFilePath if this is a second instance with files to import
          string? importTakeFilePath = null;
          // Resolved only when the name is registered. Otherwise the path stays null and the check
          // below runs without a file to import.
          if (singleInstanceScope.IsRegisteredWithName<string>("ImportTakeFilePath")) {
            importTakeFilePath = singleInstanceScope.ResolveNamed<string>("ImportTakeFilePath");
          }

          // When startup is blocked, the AppStartupBlockedException handler further down only logs
          // a warning and no dialog is shown.
          await AppStartupChecker.EnsureAppIsNotAlreadyRunningAsync(singleInstanceApp, _applicationPaths.DataDir.FullName, importTakeFilePath);

          // Start listening for commands from second instances that want to open database files
          _instanceCommunicationService = new InstanceCommunicationService(
            ProductInformation.OldInstallProductName + _applicationPaths.DataDir.FullName);
          await _instanceCommunicationService.StartListeningAsync(CancellationToken.None);

          // Errors and fatals each send a Sentry report and add a breadcrumb. Info, debug and
          // warning messages only add breadcrumbs to later reports.
          Log.OnError += LogOnError;
          Log.OnFatal += LogOnFatal;
          Log.OnInfo += AddBreadcrumbOnInfo;
          Log.OnDebug += AddBreadcrumbOnDebug;
          Log.OnWarn += AddBreadcrumbOnWarn;

          Log.App.Info("Ensure application paths exist.");
          _applicationPaths.EnsureInstallInfoExist(onError: e => Log.App.Warn(e, "Error creating folder."));
          // Grants Everyone full control of the database folder, so other Windows accounts on the
          // machine can open the database.
          DirectoryAccess.SetEveryoneFullControlAccess(_applicationPaths.DatabaseDir);

          Log.App.Info("Cleaning up temp folder on startup.");
          var fileSystemCleaningUtils = new FileSystemCleaningUtils(_fileDeleteHelper);
          // Deletes temp files older than 30 days, and younger ones oldest first while the temp files
          // use more than the smaller of half the free space (0.5) and 1 GB.
          fileSystemCleaningUtils.CleanDirectoryByConstraints(_applicationPaths.TempDir, "*.*", maxAge: TimeSpan.FromDays(30), maxFractionOfFreeSpace: 0.5, maxBytesTotal: FileSystemCleaningUtils.GigabytesToBytes(1));

          AppStartupChecker.EnsureOperatingSystemIsSupported();

          // Runs after the temp cleanup and the operating system check, before any RunApp service
          // is created.
          _fileDeleteHelper.DeletePendingFilesAndDirectories();

          // Nested inside SingleInstance, so its registrations can depend on the scanned models
          // and services above. ConfigureRunAppDependencies adds the WPF Application and the
          // settings model.
          var runAppScope = singleInstanceScope.BeginLifetimeScope("RunApp", builder => {
            ConfigureRunAppDependencies(builder, app, _productType);
          });

          try {
            // Settings come first because the language, the license service and the exception dump
            // options all read them.
            _settingsModel = runAppScope.Resolve<ISettingsModel>();
            ApplySavedDisplayLanguage(_settingsModel);
            _licenseService = runAppScope.Resolve<LicenseService>();
            // Managed dumps follow the setting either way. Native dumps can only be switched on
            // here, never off.
            _safeApplication.DumpManagedExceptions = _settingsModel.Debug.DumpManagedExceptions;
            if (_settingsModel.Debug.DumpNativeExceptions) {
              _safeApplication.EnableDumpNativeExceptions();
            }

            // Run settings migration before any other code touches settings
            await MigrateSettingsAsync();

            _licenseService.StartRemoteCheck(); // no constraints on 1st one

            await RunApplicationAsync(runAppScope);
            // Reached only when RunApplicationAsync returns normally. If it throws, settings are
            // not saved, but the finally still disposes the scope.
            _settingsModel?.Save();
          }
          finally {   // Stop singleton components
            // The RunApp scope is disposed before the SingleInstance scope in the outer finally,
            // so inner singletons stop first.
            if (runAppScope != null) {
              await runAppScope.DisposeAsync();
            }
          }
        }
        finally {
          if (singleInstanceScope != null) {
            await singleInstanceScope.DisposeAsync();
          }
        }
      }
      catch (ErrorCreatingDirectoryOnStartupException innerException) {
        // We can't really write to our data folders
        // This includes settings, logs and database files.
        var message = "The application failed to access the configured data path or disk. " +
                      $"\nThere could be a problem with the installation, please try to reinstall the application or contact support.";
        // Headless runs only log the error. Otherwise a dialog with a help link is shown.
        if (SuppressStartupDialogs) {
          Log.App.Error(innerException, message);
        }
        else {
          MessageDialog.Current.ShowErrorDialogWithLink("Error", message, "https://support.example/help");
        }
      } catch(AppStartupBlockedException ex) {
        Log.App.Warn(ex, "App startup was blocked.");
      } catch (Exception e) {
        // If we get here so early in the startup there is very little we can do,
        // but we handle it with the SafeApplicationException, so we don't get double messages
        _safeApplication.HandleUnhandledException(SafeApplication.ExceptionSource.MainThread, e, true);
      } finally {
        // Must close the dialogs, or else the application stays in memory, even though everything else is shut down
        MessageDialog.Current.CloseAll();
      }
    }

    /// <summary>
    /// Schedules three jobs: take extraction, take upload and share consent, each with its
    /// DefaultTrigger. replace: true overwrites jobs or triggers that already use the same keys.
    /// The scheduler is started only after scheduling and is returned so StopBackgroundJobsAsync
    /// can shut it down.
    /// </summary>
    private static async Task<IScheduler> InitializeJobScheduling(IComponentContext context) {
      var scheduler = context.Resolve<IScheduler>();

      var jobs = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>> {
        {JobBuilder.Create<TakeExtractionJob>().Build(), new List<ITrigger>
          {
            TakeExtractionJob.DefaultTrigger
          }
        }, {
          JobBuilder.Create<TakeUploadJob>().Build(), new List<ITrigger> {
            TakeUploadJob.DefaultTrigger
          }
        }, {
          JobBuilder.Create<ShareConsentJob>().Build(), new List<ITrigger>
          {
            ShareConsentJob.DefaultTrigger
          }
        }
      };
      await scheduler.ScheduleJobs(jobs,  true).ConfigureAwait(false);
      await scheduler.Start().ConfigureAwait(false);
      return scheduler;
    }

    /// <summary>
    /// Relies on _settingsModel having been assigned in StartAsync. Every exception is logged and
    /// swallowed so startup goes on. SensorPlateParticipationMigration.Apply runs only when the
    /// main migration did not throw.
    /// </summary>
    private async Task MigrateSettingsAsync() {
      try {
        Log.App.Info("Starting settings migration process");

        // Create the settings migration manager
        var migrationManager = new SettingsMigrationManager(_settingsModel!);

        // Attach event handlers for logging migration progress
        migrationManager.MigrationStarted += (nextVersion, totalSteps, message) => Log.App.Info(message);
        migrationManager.MigrationStepStarted += (currentStep, message) => Log.App.Info(message);
        migrationManager.MigrationStepCompleted += (completedStep, message) => Log.App.Info(message);
        // A failed step is logged as a warning only. Whether a SettingsMigrationException follows
        // is decided by the migration manager.
        migrationManager.MigrationFailed += (failedStep, message) => Log.App.Warn(message);
        migrationManager.MigrationCompleted += (version) => Log.App.Info($"Settings migration completed to version {version}");

        // Execute migration
        await migrationManager.MigrateSettingsAsync();

        // Apply post-migration transforms
        SensorPlateParticipationMigration.Apply(_settingsModel!);

        Log.App.Info("Settings migration process completed");
      }
      catch (SettingsMigrationException ex) {
        Log.App.Error(ex, "Error during settings migration");
        // Continue with startup - don't block the application
      }
      catch (Exception ex) {
        Log.App.Error(ex, "Unexpected error during settings migration");
        // Continue with startup - don't block the application
      }
    }

    /// <summary>
    /// Every registration here is a singleton within the RunApp scope.
    /// </summary>
    private static void ConfigureRunAppDependencies(ContainerBuilder builder, Application app, MotionCatalystLicense.LicenseProducts licenseProducts) {
      builder.RegisterInstance(app).AsSelf().As<Application>().SingleInstance();
      builder.Register(_ => new WpfApplicationLifecycle(app)).As<IApplicationLifecycle>().SingleInstance();
      builder.RegisterType<WpfSchedulerProvider>().As<ISchedulerProvider>().SingleInstance();
      builder.Register<ISchedulers>(c => new SchedulerProvider(c.Resolve<ISchedulerProvider>())).AsSelf().AsImplementedInterfaces().SingleInstance();

      // The SettingsModel is built from the settings folder taken from IApplicationPaths, which is
      // resolved in the outer scope.
      builder.Register(_ => new SettingsModel(_.Resolve<IApplicationPaths>().SettingsDir, false)).AsSelf().AsImplementedInterfaces().SingleInstance();
      builder.RegisterType<InstantReplaySettings>().AsSelf().AsImplementedInterfaces().SingleInstance();

      // In headless mode an unregistered FirebaseAnalytics is returned at once. Otherwise
      // registration gets FirebaseRegisterTimeout, two seconds, and the analytics cache is reset
      // first if it cannot be read. MaxEntries from a default Options object is the size passed to
      // that check.
      builder.Register<IFirebaseAnalytics>(c => {
        if (SuppressStartupDialogs) {
          Log.App.Info("MC_HEADLESS set; skipping Firebase Analytics initialization");
          return new FirebaseAnalytics();
        }
        var analyticsCachePath = AnalyticsQueuePaths.FirebaseCache(c.Resolve<IApplicationPaths>());
        var appInstanceId = c.Resolve<IUniqueMachineIDService>().UniqueMachineIdentifier;
        var cacheMaxFileSize = new Options("default").Cache.MaxEntries;
        return RegisterFirebaseAnalyticsWithTimeout(
          () => {
            AnalyticsQueueRecovery.ResetFirebaseCacheIfUnreadable(analyticsCachePath, cacheMaxFileSize);
            return new FirebaseAnalytics().Register(options => {
              options.Cache.Path = analyticsCachePath;
              options.Credentials = new Options.CredentialsOptions(FirebaseAnalyticsAppId, FirebaseAnalyticsApiSecret, appInstanceId);
            });
          },
          FirebaseRegisterTimeout);
      }).AsSelf().AsImplementedInterfaces().SingleInstance();

      // Register core system model (GlobalState, SystemStateModel, etc.)
      SystemModelConfiguration.RegisterSubSettingsModels(builder);

      // NotifyBetaVersions is read once, when the singleton is first resolved. A later change to
      // the notification setting does not reach this LicenseService.
      builder.Register(c => {
        var notificationSettings = c.Resolve<NotificationSettings>();
        return new LicenseService(
                 c.Resolve<IApplicationPaths>(),
                 notificationSettings.NotifyBetaVersions,
                 licenseProducts, 
                 c.Resolve<ILicenseTimeHelper>(),
                 c.Resolve<ISettingsModel>(),
                 c.Resolve<IActivityFlagsModel>(),
                 c.Resolve<IRemoteLicenseService>(),
                 c.Resolve<IUniqueMachineIDService>(),
                 c.Resolve<INetworkConnectivity>());
      })
        .AsSelf()
        .AsImplementedInterfaces()
        .SingleInstance();
      
      // Types ending in FlagsModel are registered only under their interfaces. Resolving one by
      // its concrete type fails.
      builder.RegisterAssemblyTypes(typeof(SystemStateModel).Assembly)
        .Where(t => t.Name.EndsWith("FlagsModel", StringComparison.Ordinal))
        .AsImplementedInterfaces()
        .SingleInstance();
      
      builder.RegisterType<LicensedProductModel>().AsSelf().As<ILicensedProductModel>().SingleInstance();

      builder.RegisterType<LicenseTimeHelperTimeServers>().AsImplementedInterfaces().SingleInstance();

      builder.RegisterInstance(TimeProvider.System)
        .As<TimeProvider>().SingleInstance();
      
      builder.RegisterType<DateTimeProvider>().AsImplementedInterfaces().SingleInstance();

      builder.RegisterType<UniqueMachineIDService>().As<IUniqueMachineIDService>().SingleInstance();

      builder.RegisterType<DefaultNetworkConnectivity>().As<INetworkConnectivity>().SingleInstance();
    }

    /// <summary>
    /// Throws ArgumentNullException on null settings. Otherwise it initialises localization with
    /// the saved General.Language.
    /// </summary>
    internal static void ApplySavedDisplayLanguage(ISettingsModel settings) {
      ArgumentNullException.ThrowIfNull(settings);
      LocalizationService.Initialize(settings.General.Language);
    }

    // Registration runs on a worker thread with a bounded wait. On failure or timeout an
    // unbound instance is returned so startup can continue without analytics.
    internal static IFirebaseAnalytics RegisterFirebaseAnalyticsWithTimeout(Func<IFirebaseAnalytics> register, TimeSpan timeout) {
      var task = Task.Run(register);
      try {
        if (task.Wait(timeout)) {
          return task.Result;
        }
      } catch (Exception e) {
        Log.App.Error(e, "Failed to initialize Firebase Analytics");
        return new FirebaseAnalytics();
      }

      Log.App.Warn($"Firebase Analytics registration did not complete within {timeout.TotalSeconds:0}s; continuing without analytics");
      // The continuation runs only for faulted tasks, so t.Exception is non-null there. It logs
      // failures that occur after the caller has already moved on.
      task.ContinueWith(t => Log.App.Warn(t.Exception!.Flatten(), "Firebase Analytics registration failed after timeout"),
        CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
      return new FirebaseAnalytics();
    }

    /// <summary>
    /// Checks the drive that holds StudentsDir. The free space is humanized before the comparison
    /// so the message can show it.
    /// </summary>
    private static void NotifyIfRunningLowOnDiskSpace(IApplicationPaths applicationPaths) {
      try {
        var driveInfo = applicationPaths.StudentsDir.GetDrive();
        var freeSpace = driveInfo.AvailableFreeSpace.Bytes().ToFullWords();

        // The threshold is in decimal bytes. For example, 4,200,000,000 free bytes on "C:\"
        // triggers the warning for drive "C", while 6e9 does not.
        if (driveInfo.AvailableFreeSpace < 5e9) { // 5 GB
          var driveName = driveInfo.Name.Replace(":\\", string.Empty);

          var message = $"Free space on drive {driveName}: {freeSpace}";
          Log.App.Warn("Running low on disk space, notifying user. " + message);
          // In headless mode the low space is only logged.
          if (!SuppressStartupDialogs) {
            MessageDialog.Current.ShowWarningDialog("Low on disk space", $"Please free up disk space before you continue to use {ProductInformation.ProductName} or it may become unstable.\n\n{message}");
          }
        }
      }
      catch (IOException e) {
        Log.App.Warn(e, "Unable to read available space on video file storage drive.");
      }
      catch (UnauthorizedAccessException e) {
        Log.App.Warn(e, "Unable to read available space on video file storage drive.");
      }
      catch (Exception e) {
        // Exceptions other than IO and access errors are logged as errors. All of them are
        // swallowed, so startup continues either way.
        Log.App.Error(e, "Unexpected error.");
      }
    }

    /// <summary>
    /// Shutdown(true) waits for running jobs to finish. After JobShutdownTimeout, 15 s, only the
    /// wait is given up and shutdown continues in the background. Exceptions other than the timeout
    /// reach the caller.
    /// </summary>
    private static async Task StopBackgroundJobsAsync(IScheduler jobSchedule)
    {
      try {
        // Don't stall shutdown while waiting for a job.
        await Task.Run(() => jobSchedule.Shutdown(true)).WaitAsync(JobShutdownTimeout).ConfigureAwait(false);
      }
      catch (TimeoutException) {
        Log.App.Warn($"Background jobs did not stop within {JobShutdownTimeout.TotalSeconds:0} s. Continuing shutdown.");
      }
    }

    /// <summary>
    /// Returns false while the dispatcher is still running, so startup continues. Once dispatcher
    /// shutdown has begun, it stops the scheduled jobs, marks the application closed (AppClosed) and returns
    /// true, and the caller should stop starting up.
    /// </summary>
    internal static async Task<bool> StopStartupIfUiShutDownAsync(Dispatcher dispatcher, IApplicationModel applicationModel, IScheduler jobSchedule) {
      if (!dispatcher.HasShutdownStarted) {
        return false;
      }

      Log.App.Warn("The UI thread shut down while the app was starting. The app is closing.");

      // Because of ConfigureAwait(false), SetApplicationState may run on a thread-pool thread
      // rather than the dispatcher thread.
      await StopBackgroundJobsAsync(jobSchedule).ConfigureAwait(false);
      applicationModel.SetApplicationState(ApplicationState.AppClosed);

      return true;
    }

    /// <summary>
    /// The warning is always logged. The question dialog is skipped when suppressDialogs is true.
    /// </summary>
    internal static void ShowDatabaseNotSupported(SCDatabaseVersionNotSupportedException e, IApplicationPaths applicationPaths, bool suppressDialogs) {
      Log.Model.Warn(e, "Cannot start: this version does not support the database version");
      if (suppressDialogs) {
        return;
      }
      var message = $"The version of {ProductInformation.ProductName} you are running is too old to read the database of recordings." +
      $"\n\n" +
      $"Either proceed to load a database backup or exit to install a newer version of TelnoRen.";
      // Yes corresponds to the "Load Backup" button. Choosing Exit or closing the dialog starts
      // nothing.
      if (MessageDialog.Current.ShowQuestionDialog(ownerWindow: null, "Database Not Supported", message, MessageBoxButton.YesNo, new[] { "Load Backup", "Exit" }) == MessageBoxResult.Yes) {
        // The recovery tool is looked for in order: the prefixed executable in BinDir, the plain
        // one in BinDir, then bin under the installed application folder. The last candidate is
        // started as it is.
        var fileName = Path.Combine(applicationPaths.BinDir.FullName, "TelnoRen.RecoveryTools.exe");
        if (!File.Exists(fileName)) {
          fileName = Path.Combine(applicationPaths.BinDir.FullName, "RecoveryTools.exe");
        }
        if (!File.Exists(fileName)) {
          fileName = Path.Combine(applicationPaths.InstalledApplicationDir.FullName, "bin", "RecoveryTools.exe");
        }
        Process.Start(fileName, "--loadbackup");
      }
    }

    // Failures while the system scope is ending are logged as warnings only.
    internal static void WriteSystemReport(ILifetimeScope systemLifetime, LifetimeScopeEnding systemLifetimeEnding, Action<ILifetimeScope> write) {
      try {
        write(systemLifetime);
      }
      catch (Exception e) when (systemLifetimeEnding.Ended) {
        Log.App.Warn(e, "The app closed before the system report was written");
      }
      catch (Exception e) {
        Log.App.Error(e, "Error generating system report");
      }
    }

    /// <summary>
    /// Resolves license, machine ID and environment services from the given scope. It logs each
    /// non-empty report line at info level, then overwrites HwReportFile with the hardware report.
    /// A resolve or write failure propagates to the caller.
    /// </summary>
    private void GenerateAndLogSystemReport(ILifetimeScope systemLifetime)
    {
        var licenseService = systemLifetime.Resolve<LicenseService>();
        var uniqueMachineIDService = systemLifetime.Resolve<IUniqueMachineIDService>();
        var systemEnvironmentInfo = systemLifetime.Resolve<ISystemEnvironmentInfo>();

        // Generate the system report using the extracted method
        var systemReport = TelnoRen.Model.SystemReportGenerator.GenerateSystemReport(
            licenseService,
            uniqueMachineIDService,
            systemEnvironmentInfo);

        // Log the report
        if (systemReport == null) {
          throw new ArgumentNullException(nameof(systemReport));
        }
        foreach (var line in systemReport.Split(NewLineSeparators, StringSplitOptions.RemoveEmptyEntries)) {
          Log.Model.Info(line);
        }

        var sb = new StringBuilder();
        TelnoRen.Model.SystemReportGenerator.GenerateHardwareReport(sb, systemEnvironmentInfo);
        File.WriteAllText(_applicationPaths.HwReportFile.FullName, sb.ToString());
    }

    private void ApplicationModelOnApplicationExitRequested() {
      _exitRequested = true;
    }

    /// <summary>
    /// After this call, NotifyUserAboutError logs instead of showing a dialog for this exception
    /// and any rethrow of the same object.
    /// </summary>
    private static void MarkExceptionToSuppressUnhandledExceptionErrorDialog(Exception ex) {
      ex.Data[SuppressUnhandledExceptionErrorDialogKey] = true;
    }

    /// <summary>
    /// Crashes are logged as fatal and everything else as error. Both levels raise the log hooks
    /// that send Sentry reports. Every exception inside is swallowed, so the handler never throws
    /// back into SafeApplication.
    /// </summary>
    private void OnUnhandledException(SafeApplication.ExceptionSource exceptionSource, Exception exception, bool isCrashing) {
      try {
        if (isCrashing) {
          Log.General.Fatal(exception, $"Unhandled exception in [{exceptionSource}].");
        } else {
          Log.General.Error(exception, $"Unhandled exception in [{exceptionSource}].");
        }

        NotifyUserAboutError(isCrashing, exception, exceptionSource);
      } catch (Exception) {
        // ignored
      }
    }

    /// <summary>
    /// Calls to this method are compiled away unless the EVENTLOG symbol is defined where the call
    /// is compiled.
    /// </summary>
    [Conditional("EVENTLOG")]
    private static void WriteToEventLog(Exception exception) {
      using (var eventLog = new EventLog("LogSender")) {
        eventLog.Source = "MotionCatalyst";
        eventLog.Log = "";
        eventLog.WriteEntry($"Exception message: {exception.Message} {Environment.NewLine}{Environment.NewLine}Stack Trace: {exception.StackTrace}{Environment.NewLine}{Environment.NewLine}Source: Motion Catalyst unhandled error", EventLogEntryType.Error, 978);
      };
    }

    /// <summary>
    /// The dialog is queued rather than shown directly. The message depends only on whether the
    /// process is crashing.
    /// </summary>
    private static void NotifyUserAboutError(bool isCrashing, Exception e, SafeApplication.ExceptionSource source) {
      if (e.Data.Contains(SuppressUnhandledExceptionErrorDialogKey) || SuppressStartupDialogs) {
        Log.App.Warn("Suppressing error dialog.");
        return;
      }

      var message = isCrashing ? $"Something went wrong and {ProductInformation.ProductName} needs to exit." : "Something went wrong.";
      MessageDialog.Current.ShowErrorDialogWithLinkQueued("Error", message, "https://support.example/help");
    }

    private void LogOnError(string message, Exception exception) {
      SendSentryReportOnLogEvent(message, exception, LogLevel.Error);
      _errorReporter.AddBreadcrumb(message, exception, LogLevel.Error);
    }

    private void LogOnFatal(string message, Exception exception) {
      SendSentryReportOnLogEvent(message, exception, LogLevel.Fatal);
      _errorReporter.AddBreadcrumb(message, exception, LogLevel.Fatal);
    }

    /// <summary>
    /// Info, debug and warning log lines only add breadcrumbs, so they appear as context in later
    /// error reports.
    /// </summary>
    private void AddBreadcrumbOnInfo(string message, Exception? exception) => _errorReporter.AddBreadcrumb(message, exception, LogLevel.Info);
    private void AddBreadcrumbOnDebug(string message, Exception? exception) => _errorReporter.AddBreadcrumb(message, exception, LogLevel.Debug);
    private void AddBreadcrumbOnWarn(string message, Exception? exception) => _errorReporter.AddBreadcrumb(message, exception, LogLevel.Warning);

    /// <summary>
    /// Reconfigures logging to write to separate log files with a '_secondary' suffix
    /// when this instance is running as a secondary instance.
    /// </summary>
    private void ReconfigureLoggingForSecondInstance(ILifetimeScope applicationComponents) {
      try {
        var logConfigService = applicationComponents.Resolve<ILogConfigurationService>();
        logConfigService.ReconfigureForSecondInstance(_applicationPaths.LogsDir, _applicationPaths.SettingsDir);
        Log.App.Info("Secondary instance detected, reconfigured to use '_secondary' suffixed log files");
      } catch (Exception ex) {
        // Log to console as fallback since logging might not be fully reconfigured
        Console.WriteLine($"Failed to reconfigure logging for second instance: {ex.Message}");
      }
    }

    /// <summary>
    /// Load the base theme (MotionCatalyst.Present Generic.xaml) into Application.Current.Resources.
    /// This makes theme colors, fonts, and UI resources available to all windows.
    /// MUST be called on the UI thread.
    /// </summary>
    static void LoadBaseThemeResources() {

      // Load the base theme from MotionCatalyst.Present
      var baseTheme = Application.LoadComponent(
        new Uri("MotionCatalyst.Present;component/themes/generic.xaml",
          UriKind.Relative)) as ResourceDictionary;
      if (baseTheme != null) {
        Application.Current.Resources.MergedDictionaries.Add(baseTheme);
      }

    }

    /// <summary>
    /// Sends error messages at the appropriate log level and adds more detail to the message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="exception"></param>
    /// <param name="logLevel"></param>
    private void SendSentryReportOnLogEvent(string message, Exception? exception, LogLevel logLevel) {
      // For example, a fatal logged after an exit request carries both Exiting=true and
      // crash=true. License information is sent only once the license service has been resolved.
      var extraData = new List<KeyValuePair<string, string>>();

      if (_exitRequested) {
        extraData.Add(new KeyValuePair<string, string>("Exiting", "true"));
      }

      if (logLevel == LogLevel.Fatal) {
        extraData.Add(new KeyValuePair<string, string>("crash", "true"));
      }

      _errorReporter.SendMessage(message, exception, logLevel, extraData, _licenseService?.LicenseInformation);
    }

    // Helper class to manage lifetime scope state
    internal sealed class LifetimeScopeEnding : IDisposable {
      bool _ended;

      public bool Ended => Volatile.Read(ref _ended);

      public void Dispose() => Volatile.Write(ref _ended, true);
    }
}
