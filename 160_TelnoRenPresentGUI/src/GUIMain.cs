/*
 * Runs the WPF front end on its own STA thread. StartGUI starts that thread and blocks until the
 * main window has loaded or the thread has finished. On the thread, the license is validated
 * through a modal dialog and the backend system is initialized. A database session scope is then
 * opened for the whole application run, the repository and view model are wired to the main
 * window, and the App runs until explicit shutdown. Any exception closes the splash and dialogs,
 * shows an error message and, when online, mails the log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Castle.ActiveRecord;
using TelnoRen.Backend;
using TelnoRen.Common;
using TelnoRen.Installation;
using TelnoRen.Present.Common;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.Licensing;
using TelnoRen.Splash;
using TelnoRen.Utilities.Email;
using TelnoRen.Utilities.Network;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Licensing;
using SplashScreen = TelnoRen.Splash.SplashScreen;

namespace TelnoRen.Present.GUI {
    /// <summary>
    /// Handles running the WPF application, and cleanup of all resources
    /// </summary>
    public class GUIMain : IDisposable {
        public GUIMain() {
            // Starts unsignaled. It is set by the main window's Loaded handler or at the end of
            // GUIThread, whichever comes first.
            _eventLoad = new ManualResetEvent(false);
        }

        public void Dispose() {
        }

        /// <summary>
        /// Starts up the logic and GUI systems 
        /// (spawns a new thread and returns immediately)
        /// </summary>
        public void StartGUI() {
            Thread guiThread = new Thread(GUIThread);
            guiThread.Name = "GUI WPF Thread";
            // WPF windows need a single-threaded apartment, and it must be chosen before Start.
            guiThread.SetApartmentState(ApartmentState.STA);
            guiThread.Start();
            // Infinite timeout: this returns only once the event is set, which GUIThread does on
            // every exit path, including license rejection and exceptions.
            _eventLoad.WaitOne(-1, false);
        }

        /// <summary>
        /// Binds Model and Presentation layers for a GUI window
        /// </summary>
        /// <param name="window"></param>
        public void Bind(TelnoRenMainGui window) {
            // The initialization check runs before the null-window test, so a null window still
            // throws when initialization failed.
            if (!_telnoRen.IsInitialized) {
                throw new TelnoRenException("Can't bind GUI because the TelnoRen system failed to initialize (exception?).");
            }

            if( window == null) return;
            window.Bind(_telnoRen);
        }

        [STAThread]
        private void GUIThread() {
            var error = false;
            TelnoRenMainGui mainWindow = null;
            try {
                ApplicationPaths.EnsureInstallInfoExist();
                // Getting the singleton does not initialize it; SetupGUI calls Init only after the
                // license is validated.
                _telnoRen = TelnoRenSystem.Instance;

                if (SetupGUI()) {
                    // The scope stays open for as long as application.Run blocks, so GUI database
                    // work shares it, and it is disposed when Run returns.
                    using (_guiDBScope = new SessionScope(FlushAction.Auto)) {
                        ViewModelLocator.ViewModel = _telnoRen.ViewModel;
                        mainWindow = new TelnoRenMainGui();
                        mainWindow.Loaded += (sender, args) => { _eventLoad.Set(); };
                        _telnoRen.Model.Data.Persistence.Database.Repository.Init(mainWindow, SessionScope.Current);
                        _telnoRen.Model.State.Workspace.Repository = _telnoRen.Model.Data.Persistence.Database.Repository;
                        Bind(mainWindow);
                        // With explicit shutdown, closing the main window alone does not end Run.
                        var application = new App{ShutdownMode = ShutdownMode.OnExplicitShutdown};
                        if (_splashScreen != null) _splashScreen.Close();
                        application.Run(mainWindow);
                    }
                }

            } catch (Exception e) {
                // The splash is closed here too, because the exception may be thrown before the
                // normal path closed it.
                if (_splashScreen != null) _splashScreen.Close();
                Log.Debug("An error occured in GUIThread: {0}", e);
                if (mainWindow != null) mainWindow.CloseDialogs();
                error = true;
            }

            // Close and cleanup
            Log.Debug("GUIMain closing");

            if (mainWindow != null) mainWindow.Close();

            // Unblocks StartGUI when the window never loaded, for example after license rejection
            // or an exception.
            _eventLoad.Set();
            MessageDialog.CloseAll();
            if (error) {
                MessageDialog.ShowErrorDialog("Unexpected error", "An unexpected error occured and the application needs to close. An Email describing your problem will now be sent to the TelnoRen Team. Our team will look into the issue as soon as possible. Please contact customer support if this problem persists.");
                SendBugReport();
            }
        }

        /// <summary>
        /// Sends current log file to the support team
        /// </summary>
        private void SendBugReport() {
            if (NetworkConnectivity.IsConnectedToInternet()) {
                string sender;
                try {
                    // Reading the owner can throw, so "-" is used as the sender instead. The
                    // license key and type read below have no guard of their own and would fall to
                    // the outer catch.
                    sender = _telnoRen.LicenseService.LicenseInformation.Owner;
                } catch (Exception) {
                    sender = "-";
                }
                try {
                    // Finds the current log file and sends to TelnoRen Support
                    var file = Path.Combine(ApplicationPaths.LogsPath, "log.txt");
                    // FileShare.ReadWrite allows opening the log while the logger still holds it
                    // open for writing.
                    var textFile = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    var reader = new StreamReader(textFile);
                    string data = reader.ReadToEnd();
                    // Puts sender, license key and license type lines in front of the full log
                    // text before mailing.
                    data = "Sender: " + sender + "\nLicensekey: " + _telnoRen.LicenseService.LicenseInformation.LicenseKey + "\nLicense type: " + _telnoRen.LicenseService.LicenseInformation.Type + "\n" + data;
                    EmailTools.SendBugReportMail("Bugreport from: " + sender, data);
                    reader.Close();
                    textFile.Close();
                } catch (Exception e) {
                    Log.Debug("Bug sending error: " + e);
                }
            }
        }

        /// <summary>
        /// Validates the license key and sets up the GUI
        /// </summary>
        private bool SetupGUI() {
            // The view model reports whether a stored license is already valid; the dialog is
            // shown only when it is not.
            LicenseDialogVM _lDialogVM = new LicenseDialogVM(_telnoRen.LicenseService);
            var window = new LicenseDialog {DataContext = _lDialogVM};
            if (!_lDialogVM.LicenseValidated) {
                window.ShowDialog();
                if (!_lDialogVM.LicenseValidated) {
                    // Closing the dialog without a valid license aborts startup, and GUIThread
                    // then skips the GUI entirely.
                    return false;
                }
                if (_telnoRen.LicenseService.LicenseInformation.Type == TelnoRen.Licensing.LicenseType.Standard) {
                    // Each license type selects a different splash bitmap resource id from the
                    // same library.
                    _splashScreen = new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 102);
                }
                if (_telnoRen.LicenseService.LicenseInformation.Type == TelnoRen.Licensing.LicenseType.ProfessionalV2) {
                    _splashScreen = new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 103);
                }
                if (_telnoRen.LicenseService.LicenseInformation.Type == TelnoRen.Licensing.LicenseType.Evaluation) {
                    _splashScreen = new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 101);
                }
            }
            // Reached both when the license was valid from the start and when the dialog has just
            // validated it.
            if (_lDialogVM.LicenseValidated) {
                if (_telnoRen.LicenseService.LicenseInformation.Type == TelnoRen.Licensing.LicenseType.ProfessionalV2) {
                    _splashScreen = new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 103);
                }
                if (_telnoRen.LicenseService.LicenseInformation.Type == TelnoRen.Licensing.LicenseType.Standard) {
                    _splashScreen = new SplashScreen("TelnoRen.Splash.Bitmaps.dll", typeof(App).Module, 102);
                }
                try {
                    _telnoRen.Init();
                    // The evaluation startup count is decreased only after Init succeeds.
                    _telnoRen.LicenseService.DecreaseEvaluationStartups();
                } catch (Exception e) {
                    Log.Debug("An unforeseen error occured. This application will now close. " + e);
                    ErrorBox.Show("An unforeseen error occured. This application will now close. ");
                    SendBugReport();
                    // The system is disposed before returning false, so GUIThread goes straight to
                    // cleanup without opening a window.
                    _telnoRen.Dispose();
                    return false;
                }
            }
            return true;
        }

        private readonly ManualResetEvent _eventLoad;
        private SessionScope _guiDBScope;
        private TelnoRenSystem _telnoRen;
        /// <summary>
        /// Static, so every GUIMain instance shares this splash reference.
        /// </summary>
        private static SplashScreen _splashScreen;
    }
}
