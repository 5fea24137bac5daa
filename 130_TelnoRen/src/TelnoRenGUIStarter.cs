/*
 * Starts the WPF GUI behind a license gate. The constructor shows a splash picked by license type,
 * opens the license dialog when running an evaluation or when the license is invalid or not OK,
 * and throws if the license is still invalid afterwards. BindSystem must run before ShowGui,
 * because ShowGui and the notifications read the bound system's model. ShowGui blocks in
 * ShowDialog until the main window closes, and Dispose releases the splash and notifications and
 * closes the main window.
 */
using System;
using System.Windows;
using TelnoRen.Common.Exceptions;
using TelnoRen.Licensing;
using TelnoRen.Notifications;
using TelnoRen.Present.GUI;
using TelnoRen.Present.Licensing;
using TelnoRen.Splash;
using ITelnoRenVM = TelnoRen.ViewModel.Interfaces.ITelnoRenVM;
using ILicenseDialogVM = TelnoRen.ViewModel.Interfaces.ILicenseDialogVM;
using LicenseDialogInfoScreenVM = TelnoRen.ViewModel.Licensing.LicenseDialogInfoScreenVM;
using LicenseDialogVM = TelnoRen.ViewModel.Licensing.LicenseDialogVM;
using LicenseInfoStatesEnum = TelnoRen.ViewModel.Interfaces.LicenseInfoStatesEnum;
using TelnoRen.Backend;
using TelnoRen.Utilities;

namespace TelnoRen
{
    public class TelnoRenGUIStarter : IDisposable
    {
        private readonly App _app;
        private readonly LicenseService _licenseService;
        private TelnoRenMainGui _telnorenMainGui;
        private MigrationNotification _migrationNotification;
        private ConnectivityNotification _connectivityNotification;
        private TelnoRenSystem _telnoRenSystem;
        private ForcePlateNotification _forcePlateNotification;

        private SplashScreen _splashScreen;

        public TelnoRenGUIStarter(App app, LicenseService licenseService)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            if (licenseService == null)
            {
                throw new ArgumentNullException("licenseService");
            }

            _app = app;
            _licenseService = licenseService;

            // The splash can be null here when the license type matches none of the cases in
            // ShowSplashScreen.
            _splashScreen = ShowSplashScreen(_licenseService.LicenseInformation.Type);

            LicenseType? licenseChecked = ShowLicensingDialogIfEvalOrLicenseProblem(_licenseService);

            // A null result means the license was still invalid after any dialog, so the GUI is
            // not started.
            if (licenseChecked == null)
                throw new SCNoLicenseException("TelnoRenGUIStarter() failed: no valid license");

            // Each successful start under an evaluation license uses up one evaluation startup.
            if (licenseChecked == LicenseType.evaluation)
                _licenseService.DecreaseEvaluationStartups();

            // A splash is created again, without fade-in, when none is held at this point, using
            // the license type as it is after the dialog.
            if (_splashScreen == null)
            {
                _splashScreen = ShowSplashScreen(_licenseService.LicenseInformation.Type, false);
            }
        }

        public void BindSystem(TelnoRenSystem telnoRenSystem)
        {
            if (telnoRenSystem == null)
            {
                throw new ArgumentNullException("telnoRenSystem");
            }

            _telnoRenSystem = telnoRenSystem;

            // Needs the bound system's persistence layer, so this cannot be created in the
            // constructor.
            _migrationNotification = new MigrationNotification(_telnoRenSystem.Model.Persistence.DatabaseManager.MigrationManager);
        }

        private static SplashScreen ShowSplashScreen(LicenseType? licenseType, bool fadeIn = true)
        {
            // Display new Splash Screen based upon Product Type
            switch (licenseType)
            {
                // Each known license type picks its own bitmap resource id from the same module;
                // any other type, including null, gives no splash.
                case LicenseType.standard:
                    return new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 102,
                                                                         fadeIn);
                case LicenseType.pro:
                    return new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 103,
                                                                         fadeIn);
                case LicenseType.evaluation:
                    return new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 101,
                                                                         fadeIn);
            }
            return null;
        }

        public void ShowGui(ITelnoRenVM viewModel)
        {

            // Reads settings from _telnoRenSystem, so this fails if BindSystem was not called
            // first.
            _app.MainWindow = _telnorenMainGui = new TelnoRenMainGui(_telnoRenSystem.Model.Settings.General.UseFullScreen)
            {
                DataContext = viewModel
            };

            _connectivityNotification = new ConnectivityNotification(_telnoRenSystem.Model.HardwareDeviceModel.Connectivity, _telnoRenSystem);
            
            _forcePlateNotification = new ForcePlateNotification(_telnorenMainGui, _telnoRenSystem.Model.HardwareDeviceModel, _telnoRenSystem.Model.Settings);

            // Subscribed before ShowDialog so the splash stays up until the main window has
            // loaded; ShowDialog then blocks until the window closes.
            _telnorenMainGui.Loaded += HandleMainGuiLoaded;
            _telnorenMainGui.ShowDialog();
        }

        private void HandleMainGuiLoaded(object sender, RoutedEventArgs e)
        {
            if (_splashScreen != null)
            {
                _splashScreen.Dispose();
                _splashScreen = null;
            }
        }

        public void Dispose()
        {
            // Releases the helpers one by one; the main window is closed only if ShowGui created
            // it.
            DisposeUtils.Dispose(ref _splashScreen);
            DisposeUtils.Dispose(ref _migrationNotification);
            DisposeUtils.Dispose(ref _connectivityNotification);
            DisposeUtils.Dispose(ref _forcePlateNotification);
            if (_telnorenMainGui != null)
            {
                _telnorenMainGui.Close();
            }
        }

        private LicenseType? ShowLicensingDialogIfEvalOrLicenseProblem(LicenseService licensingService)
        {
            try
            {
                // The dialog is shown for any evaluation, and for any license that is invalid or
                // whose info state is not LicenseOK.
                if (licensingService.IsRunningEvaluation() ||
                    (!licensingService.IsValid() || LicenseDialogInfoScreenVM.GetLicenseState(licensingService) != LicenseInfoStatesEnum.LicenseOK))
                {

                    ILicenseDialogVM licenseDialogViewModel = new LicenseDialogVM(licensingService);

                    var licenseDlg = new LicenseDialog
                                                {
                                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                                    DataContext = licenseDialogViewModel
                                                };

                    // The modal dialog would sit alongside the splash, so the splash is released
                    // as soon as the dialog loads.
                    licenseDlg.Loaded += (e, r) => DisposeUtils.Dispose(ref _splashScreen);

                    licenseDlg.ShowDialog();
                }

                // Validity and type are read again after the dialog, because the user may have
                // changed the license there.
                return !licensingService.IsValid() ? null : (LicenseType?)licensingService.LicenseInformation.Type;
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the dialog, is wrapped with the original
                // kept as the inner exception.
                throw new Exception("Failed to show licensing dialog", ex);
            }
        }
    }
}
