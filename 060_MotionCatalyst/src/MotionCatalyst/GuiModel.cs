namespace MotionCatalyst
{
   using System;
   using System.Collections.Concurrent;
   using System.Linq;
   using System.Reflection;
   using System.Threading;
   using System.Threading.Tasks;
   using System.Windows;
   using DynamicData;
   using MelraLin.Collect.Core.Calibration;
   using MelraLin.Collect.Core.PressurePad;
   using MelraLin.MotionCatalyst.DomainModel;
   using MelraLin.Utils.Extensions;
   using MelraLin.WPF.Controls;
   using MelraLin.WPF.Dialogs;
   using MelraLin.WPF.Managers;
   using MotionCatalyst.Logging;
   using MotionCatalyst.Present;
   using MotionCatalyst.Present.Dialogs;
   using MotionCatalyst.Present.StudentWindow;
   using MotionCatalyst.Settings;
   using TelnoRen.Licensing;
   using TelnoRen.Licensing.Core;
   using TelnoRen.Licensing.Core.Api.v2.Dto;
   using TelnoRen.Model.Interfaces;
   using TelnoRen.Model.Notifications;
   using TelnoRen.Model.Persistence.DB;
   using TelnoRen.ViewModel;
   using TelnoRen.ViewModel.Dialogs;
   using TelnoRen.ViewModel.Interfaces;
   using TelnoRen.ViewModel.Licensing;
   using SplashScreen = MotionCatalyst.Present.Windows.SplashScreen;

   public sealed class GuiModel : IDisposable
   {
      private readonly ConcurrentDictionary<PressurePadIdentifier, PressurePadNotification> _calibrationNotifications = new ConcurrentDictionary<PressurePadIdentifier, PressurePadNotification>();

      private readonly Application _app;
      private readonly IApplicationModel _applicationModel;
      private readonly LicenseService _licenseService;
      private readonly ILicensedProductModel _productModel;
      private readonly ISettingsModel    _settingsModel;
      private          WindowManager _windowManager;
      private          DatabaseMigrationVM _databaseMigrationVM;
      private bool _isDisposed;
      private IDisposable _pressurepadSubscriber;
      private SplashScreen _splashScreen;

     public GuiModel( Application app, IApplicationModel applicationModel, LicenseService licenseService, ILicensedProductModel productModel, MotionCatalystLicense.LicenseProducts productType, ISettingsModel settingsModel)
      {
         if (licenseService == null)
            throw new ArgumentNullException(nameof(licenseService));

         _app = app ?? throw new ArgumentNullException(nameof(app));
         _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
         _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
         _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
         _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

#if NETCOREAPP
         Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xceed.Wpf.Toolkit.NET5.dll"));
         Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MotionCatalyst.Present.dll"));
         Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("MotionCatalyst.Present;component/themes/generic.xaml", UriKind.Relative)) as ResourceDictionary);
#endif

         // Apply default user scaling factor from settings to all DpiAwareWindows constructed after this point.
         DpiAwareWindow.UserScalingFactorDefault = _settingsModel.Windows.WindowUserScaling;

         _windowManager = WindowManager.Instance;
      }

      public void BindSystem( PersistenceModel persistenceModel )
      {
         if( persistenceModel == null )
            throw new ArgumentNullException( nameof(persistenceModel) );

         _databaseMigrationVM = new DatabaseMigrationVM( persistenceModel.DatabaseManager.MigrationManager );
         _databaseMigrationVM.ShowDialogAsWindow += DatabaseMigrationVMOnShowDialogAsWindow;
      }

      public void Dispose()
      {
         if (_isDisposed) return;

         try
         {
            _splashScreen?.Dispatcher.BeginInvoke(new Action(() =>
            {
               _splashScreen?.Close();

               _splashScreen = null;
            }));

            this._licenseService.RemoteVerificationChanged -= LicenseServiceOnRemoteVerificationChanged;

            if (_databaseMigrationVM != null)
            {
               _databaseMigrationVM.ShowDialogAsWindow -= DatabaseMigrationVMOnShowDialogAsWindow;
               _databaseMigrationVM?.Dispose();
               _databaseMigrationVM = null;
            }

            _splashScreen = null;
            _databaseMigrationVM = null;

            _pressurepadSubscriber?.Dispose();
         }
         finally
         {
            _isDisposed = true;
         }
      }

      /// <summary>
      /// Checks the license state. If trial or unlicensed then will attempt to activate. On failure throws.
      /// </summary>
      public void EnsureValidLicense()
      {
         _app.Dispatcher.Invoke( () =>
         {
            var license = ShowLicensingDialogIfEvalOrLicenseProblem(_licenseService, _windowManager, showOnEval: true);

            if (!license.HasValue)
            {
               throw new SCNoLicenseException("No valid license.");
            }

            Log.Model.Info("License is valid.");

            _licenseService.RemoteVerificationChanged           += LicenseServiceOnRemoteVerificationChanged;
         } );
      }

      public void ShowGui( TelnoRenVM vm, IPressurePadDevicesModel pressurePadDevicesModel, IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel)
      {
         if (!_app.Dispatcher.CheckAccess())
         {
            _app.Dispatcher.Invoke(() => ShowGui(vm, pressurePadDevicesModel, deviceCalibrationAggregatorModel));
            return;
         }

         using var mainGui = CreateGuiWindow(vm, pressurePadDevicesModel, deviceCalibrationAggregatorModel);
         WindowManagerWindow<PleaseWaitForJobsDialog, IPleaseWaitForJobsDialogVM> pleaseWaitForJobsDialog = null;
         using (var feedbackScreenWindow = _windowManager.CreatePrimaryWindow<FeedbackScreenWindow, IFeedbackScreenVM>(vm.FeedbackScreen, WindowProperties.StudentScreen))
         {
            feedbackScreenWindow.Window.Init( _settingsModel.Windows );

            if (_applicationModel.ExitRequested)
            {
               return;
            }

            SynchronizationContext.SetSynchronizationContext(null);

            mainGui.Window.Loaded += (sender, _) =>
            {
               var window = (Window)sender;
               pleaseWaitForJobsDialog = _windowManager.CreateChildWindow<PleaseWaitForJobsDialog, IPleaseWaitForJobsDialogVM>(window, vm.PleaseWaitForJobsDialogVM);
            };

            mainGui.Window.Closing += (c, e) =>
            {
               feedbackScreenWindow.Window.Close();
               pleaseWaitForJobsDialog?.Window.Close();
            };

            _applicationModel.SetApplicationState(ApplicationState.Calibration);
            mainGui.ShowDialog();

            var timeout = TimeSpan.FromSeconds(3);
            vm.WorkModel.EndWorkSessionAsync().Wait(timeout);
            vm.WorkModel.BusyTask.Wait(timeout);
         }

         _applicationModel.RequestExit( mainGui.Window, null );
      }

      public void ShowSplashScreen( MotionCatalystLicense.LicenseProducts productType)
      {
         if (!_app.Dispatcher.CheckAccess())
         {
            _app.Dispatcher.BeginInvoke(new Action(() => ShowSplashScreen(productType)));
            return;
         }

         if (_splashScreen == null)
         {
            _splashScreen = new SplashScreen();
         }

         string title = "MelraLin";
         switch (productType)
         {
            case MotionCatalystLicense.LicenseProducts.Unlicensed:
               break;
            case MotionCatalystLicense.LicenseProducts.MotionCatalyst:
               title = "MotionCatalyst";
               break;
            case MotionCatalystLicense.LicenseProducts.TelnoRen:
               title = "TelnoRen";
               break;
            case MotionCatalystLicense.LicenseProducts.Torbetro:
               title = "Torbetro";
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(productType), productType, null);
         }

         _splashScreen.Title = title;
         _splashScreen.Show();
      }

      private void AddPressurePads(IPressurePadDevice pressurePadDevice)
      {
         var calibrationNotification = new PressurePadNotification(pressurePadDevice);

         Task.Run( () =>
         {
            calibrationNotification.Init();

            if (!_calibrationNotifications.TryAdd(pressurePadDevice.Identifier, calibrationNotification))
            {
               Log.App.Error($"Error when attempting to add calibration notification instance for the pressure pad with id {pressurePadDevice.Identifier}");
               return;
            }

            Log.App.Debug($"Added pressure pad with id {pressurePadDevice.Identifier}");
         }).ForgetAsync(e =>
         {
            Log.App.Error(e, $"Error when initializing calibration notification for the pressure pad with ID {pressurePadDevice.Identifier}.");
         });
      }

      private WindowManagerWindow<TelnoRenMainGui, ITelnoRenVM> CreateGuiWindow(ITelnoRenVM viewModel, IPressurePadDevicesModel pressurePadDevicesModel, IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel)
      {
         var mainGui = _windowManager.CreatePrimaryWindow<TelnoRenMainGui, ITelnoRenVM>(viewModel);

         mainGui.Window.Init(_settingsModel);
         _app.MainWindow = mainGui.Window;

         var forcePlateNotification = new CalibrationNotificationForcePlate(deviceCalibrationAggregatorModel);

         _pressurepadSubscriber = pressurePadDevicesModel.Devices.Connect()
            .OnItemAdded(AddPressurePads)
            .OnItemRemoved(RemovePressurePads)
            .Subscribe();

         ((FrameworkElement)mainGui.Window).Loaded += (c,e) =>
         {
            _splashScreen?.Close();

            _splashScreen = null;

            Task.Run(async () =>
            {
               _licenseService.RemoteVerificationChanged -= LicenseServiceOnRemoteVerificationChanged;

               forcePlateNotification.Init();

               // Calibrate silently
               await DoSilentHardwareCalibrationAsync(deviceCalibrationAggregatorModel);
            }).ForgetAsync(t =>
            {
               Log.App.Error(t, "Error in handler of Loaded event.");
            });
         };

         mainGui.Window.Closed += (c, e) =>
         {
            forcePlateNotification.Dispose();

            foreach (var kvp in _calibrationNotifications)
            {
               kvp.Value.Dispose();
            }
         };

         return mainGui;
      }

      private void DatabaseMigrationVMOnShowDialogAsWindow(IPleaseWaitDialogVM vm)
      {
         _app.Dispatcher.Invoke(() =>
         {
            var parentWindow = _app.MainWindow;
            var managedWindow = parentWindow != null ? _windowManager.CreateChildWindow<PleaseWaitDialog, IPleaseWaitDialogVM>(parentWindow, vm) : _windowManager.CreatePrimaryWindow<PleaseWaitDialog, IPleaseWaitDialogVM>(vm);
            managedWindow.Window.Closed += (c, e) =>
            {
               managedWindow.Dispose();
            };

            managedWindow.Show();
         });
      }

      private async Task DoSilentHardwareCalibrationAsync(IDeviceCalibrationAggregatorModel deviceCalibrationAggregatorModel)
      {
         Log.Collect.Info($"Trying to calibrate devices silently on startup.");

         if( await deviceCalibrationAggregatorModel.TryCalibrateAsync() )
         {
            Log.Collect.Info("Successfully calibrated sensor plate on startup.");
         }
         else
         {
            Log.Collect.Warn("Calibrating silently on startup failed.");
         }
      }

      private void LicenseServiceOnRemoteVerificationChanged(Response response)
      {
         _app.Dispatcher?.BeginInvoke(new Action(() =>
         {
            var license = ShowLicensingDialogIfEvalOrLicenseProblem(_licenseService, _windowManager, false);
            if (!license.HasValue)
            {
               _applicationModel.RequestExit( this );
            }
         }));
      }

      private void RemovePressurePads(IPressurePadDevice pressurePadDevice)
      { 
         if (!_calibrationNotifications.TryRemove(pressurePadDevice.Identifier,
                out var calibrationNotification))
         {
            Log.App.Error($"Unuable to remove notification instance for disconnected pressure pad from th elist of pressure pad notifications. Pressire pad ID: {pressurePadDevice.Identifier}");
            return;
         }

         Log.App.Debug($"Removed pressure pad with id {pressurePadDevice.Identifier}");
      }

      /// <summary>
      /// Shows the licensing dialog if the license is not valid or in a problem state, and optionally on trial
      /// </summary>
      /// <param name="showOnEval">If true, the dialog is also shown while a trial license is in use</param>
      /// <returns>The license type if the license is valid afterwards, otherwise null</returns>
      private MotionCatalystLicense.LicenseType? ShowLicensingDialogIfEvalOrLicenseProblem( LicenseService licensingService, WindowManager windowManager, bool showOnEval )
      {
         try
         {
            // NOTE:  Don't use the state function, it can be tricky when doing development and not always accurate
            
            // We check the dialog state separate because if you are evaluating we want the license dialog to show but if
            // you are valid (liscensed) then we don't want the dialog to show.  If the dialog is showing then they are
            // able to fall back to the trial license, which is not what we want.  We want them to have to put in a 
            // valid license before falling back to trial.

            var licenseStates = new[]
            {
               LicenseInfoStatesEnum.Blocked,
               LicenseInfoStatesEnum.Expired,
               LicenseInfoStatesEnum.Failure408, // Remote timeout failure. The client will be considered an "offline" client.  Basically deny.
               LicenseInfoStatesEnum.Failure409, // Demo already used.
               LicenseInfoStatesEnum.Failure429, // Try again later.  We need to keep our failure state for these.
               LicenseInfoStatesEnum.Failure500, // Server error. We need to keep our failure state for these.
            };

            var eval = (showOnEval && licensingService.IsTrial());
            var notValid = !licensingService.IsValid();
            var hasLicenseStateProblem = licenseStates.Contains(LicenseService.GetLicenseState(licensingService));

            if( eval || notValid || hasLicenseStateProblem)
            {
               //Have to move the license into a product to get activities out.
               if (licensingService.HasInstalledLicense() && !licensingService.HasActivities())
               {
                  Log.Licensing.Error("The license has no activities to start the application.");
                  MessageDialog.Current.ShowErrorDialog("License outdated", "The license has no activities to start the application. Please contact support.");
               }

               using var vm = new LicenseDialogVM( licensingService, _productModel, _applicationModel );
               using var dialog = windowManager.CreatePrimaryWindow<LicenseDialog, ILicenseDialogVM>(vm, new WindowProperties() { WindowStartupLocation = WindowStartupLocation.CenterScreen });
               dialog.Window.Loaded += OnWindowOnLoaded;
               dialog.ShowDialog();
            }

            return licensingService.IsValid() ? (MotionCatalystLicense.LicenseType?)licensingService.LicenseInformation.Type : default;
         }
         catch( LicenseConfigurationException e )
         {
            Log.App.Error(e, "There is a license configuration error in the application");
            return default;
         }
      }

      private void OnWindowOnLoaded(object sender, RoutedEventArgs e)
      {
         _splashScreen?.Close();

         _splashScreen = null;

         ((Window)sender).Loaded -= OnWindowOnLoaded;
      }
   }
}
