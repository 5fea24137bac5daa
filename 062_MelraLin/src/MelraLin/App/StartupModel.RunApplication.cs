using System;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using MelraLin.Collect.AxioForce;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Present;
using Quartz;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Import.AutoImport;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Windows;
using TelnoRen.Model.Workflow;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Windows;

using Task = System.Threading.Tasks.Task;

namespace MelraLin.App;

public sealed partial class StartupModel
{
    /// <summary>
    /// Builds the system, view-model and GUI scopes inside the RunApp scope and runs the GUI:
    /// splash screen, licence check, database migration, then the main window, which blocks
    /// until it closes. Returns once the background work has stopped; the scopes are disposed
    /// innermost first before it returns.
    /// </summary>
    private async Task RunApplicationAsync(ILifetimeScope runAppScope) {
      var settingsModel = _settingsModel!;
      var app = runAppScope.Resolve<Application>();

      // Model layer: the application services, the platform services (clocks, timers, system
      // environment) and the hardware systems the settings switch on. The hardware registrations
      // come last, so they are the defaults.
      await using var systemScope = runAppScope.BeginLifetimeScope("System", builder => {
        SystemModelConfiguration.ConfigureAsync(builder, settingsModel, _applicationPaths);
        builder.RegisterModule(new ModelPlatformWindowsModule(settingsModel));
        HardwareSystemsConfiguration.RegisterHardwareSystems(builder, settingsModel, _applicationPaths);
      });
      // Set just before the system scope ends, so a system report still running then is only
      // logged as a warning.
      using var systemLifetimeEnding = new LifetimeScopeEnding();

      var applicationModel = systemScope.Resolve<IApplicationModel>();
      applicationModel.ApplicationExitRequested += ApplicationModelOnApplicationExitRequested;
      try {
        // GuiModel merges the theme into the application resources, so it is made on the UI thread.
        using var guiModel = app.Dispatcher.Invoke(() => new GuiModel(
          app,
          applicationModel,
          _licenseService!,
          runAppScope.Resolve<ILicensedProductModel>(),
          _productType,
          settingsModel,
          runAppScope.Resolve<ISchedulers>()));

        // The splash screen is up before the licence check, and closes once the licence dialog
        // (if any) has loaded.
        guiModel.ShowSplashScreen(_productType);

        // Licence gate: an invalid licence throws SCNoLicenseException, which ends the start-up;
        // false means the UI thread shut down before the check could run.
        if (!guiModel.EnsureValidLicense()) {
          Log.App.Warn("The UI thread shut down before the license check. The app is closing.");
          return;
        }

        // The report is written in the background; the system scope may end first.
        _ = Task.Run(() => WriteSystemReport(systemScope, systemLifetimeEnding, GenerateAndLogSystemReport));

        NotifyIfRunningLowOnDiskSpace(_applicationPaths);

        // Database: the migration dialog is bound before the migration runs.
        var persistenceModel = systemScope.Resolve<PersistenceModel>();
        guiModel.BindSystem(persistenceModel);
        try {
          await persistenceModel.InitAsync();
        }
        catch (SCDatabaseVersionNotSupportedException e) {
          ShowDatabaseNotSupported(e, _applicationPaths, SuppressStartupDialogs);
          // The user has been told; the start-up ends without the general error dialog.
          MarkExceptionToSuppressUnhandledExceptionErrorDialog(e);
          throw;
        }

        // Watches the import folder and imports the files already in it, when auto-import is on.
        systemScope.Resolve<IAutoImportService>().Start();

        await using var viewModelScope = systemScope.BeginLifetimeScope("ViewModel", builder => {
          ViewModelConfiguration.Configure(builder);
          builder.RegisterModule<ViewModelPlatformWindowsModule>();
          // The pipe listener of the broker debug panel (071 DebugViewerVM); it runs only once started there.
          builder.RegisterType<BrokerListenerService>().As<IBrokerListenerService>().SingleInstance();
        });
        await using var guiScope = viewModelScope.BeginLifetimeScope("Gui", builder => {
          GuiModelConfiguration.Configure(builder);
        });

        IScheduler? jobSchedule = null;
        try {
          jobSchedule = await InitializeJobScheduling(systemScope);

          // The UI may have been closed while the app was starting; then the start-up stops here,
          // before anything more is made on the UI thread.
          if (await StopStartupIfUiShutDownAsync(app.Dispatcher, applicationModel, jobSchedule)) {
            return;
          }

          // Resolved on the UI thread: the GUI scope captures Dispatcher.CurrentDispatcher.
          var telnoRenVM = app.Dispatcher.Invoke(() => guiScope.Resolve<TelnoRenVM>());

          // The workflow rules of the model and GUI scans (109's debug viewer on Ctrl+Shift+D and
          // take-analysis window, 110's reopening of the last student and take, the SensorEdge
          // calibration restore) start here, on the UI thread; the GUI scope disposes them.
          app.Dispatcher.Invoke(() => guiScope.Resolve<WorkflowContainer>().Init());

          // Take files: the one given on the command line ("ImportTakeFilePath"), and those that
          // second instances hand over while the app runs.
          _takeLoadService = new TakeLoadService(guiScope.Resolve<ITakeLoadModel>(), telnoRenVM.MainMenu);
          using var takesFromOtherInstances = _takeLoadService.AcceptTakesFromOtherInstances(_instanceCommunicationService!, applicationModel);
          _takeLoadService.LoadOrImportTake(runAppScope: runAppScope);

          // Only registered when the AxioForce system is switched on.
          var launchpadDriverMismatch = guiScope.ResolveOptional<HardwareSystemAxioForce>()?.LaunchpadDriverMismatch;

          // Blocks until the main window closes.
          guiModel.ShowGui(
            telnoRenVM,
            guiScope.Resolve<IPressurePadDevicesModel>(),
            guiScope.Resolve<IDeviceCalibrationAggregatorModel>(),
            launchpadDriverMismatch);

          // Exit work: a lesson save still running gets LessonSaveShutdownTimeout to finish here
          // (077 LessonSaveShutdownService, registered in the system scope by 077's assembly scan).
          if (!await systemScope.Resolve<LessonSaveShutdownService>().WaitForSaveAsync(LessonSaveShutdownTimeout)) {
            Log.App.Warn($"The lesson save did not finish within {LessonSaveShutdownTimeout.TotalSeconds:0} s. Continuing shutdown.");
          }
        }
        finally {
          // Already stopped when the UI thread shut down during the start-up.
          if (jobSchedule is { IsShutdown: false }) {
            await StopBackgroundJobsAsync(jobSchedule);
          }
          // The lifetime scopes are disposed from here on.
          applicationModel.NotifyExitTeardownStarting();
        }
      }
      finally {
        applicationModel.ApplicationExitRequested -= ApplicationModelOnApplicationExitRequested;
      }
    }
}
