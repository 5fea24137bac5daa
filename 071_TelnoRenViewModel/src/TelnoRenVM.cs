/*
 * Root view model of the main window: it chooses which screen view model the view shows, switches
 * screens when the work session mode changes, and forwards database errors and license problems.
 * The constructor checks its required services. It then hooks persistence errors, main-window
 * close requests, the session mode stream and remote license verification, and builds the window
 * title from the product stream. Every screen change goes through the ActiveScreenState setter.
 * That setter creates the analysis, assessment, test report and help view models on first use and
 * hooks each exit event once, and those events send the state back to Menu. Dispose undoes these
 * hooks in the reverse direction, touching a lazy view model only if it was created.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.WpfFramework.VM;
using MelraLin.MotionCatalyst.DomainModel;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Logging;

using ReactiveUI;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Serves as the main window's dialog view model: a close request from the application model
    /// becomes RaiseCloseDialog from the base class.
    /// </summary>
    public class TelnoRenVM
        : ViewModelDialogReactiveBase, ITelnoRenVM, IDialogVM, IDisposable
    {
        private readonly IApplicationModel _applicationModel;
        private readonly ILicensedProductModel _productModel;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Holds the session mode subscription; Dispose releases it before removing any event
        /// handlers.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();

        /// <summary>
        /// State of TelnoRen that defines the current main screen.
        /// </summary>
        private TelnoRenProgramStateEnum _activeScreenState;
        /// <summary>
        /// Until the product observable emits a value, MainWindowTitle returns the helper's initial
        /// value rather than a product name.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _mainWindowTitleProp;
        /// <summary>
        /// The object the view binds to as the current screen: MainMenu or one of the analysis,
        /// assessment, test report or help view models.
        /// </summary>
        private object _activeScreenStateVM;

        /// <summary>
        /// Starts with an empty handler, so forwarding a persistence error works even when nobody
        /// outside has subscribed.
        /// </summary>
        public event Action<string>? DataBaseError = a => { };

        /// <summary>
        /// Only some arguments are null-checked, yet the ActiveScreenState setter reads MainMenu
        /// and FeedbackScreen, so a null mainMenuVM or studentScreen fails when the initial state
        /// is set.
        /// </summary>
        public TelnoRenVM(
            PersistenceModel persistenceModel,
            IWorkModel workModel,
            IApplicationModel applicationModel,
            ILicensedProductModel productModel,
            ILicenseService licenseService,
            IDialogsVM dialogsVM,
            IFeedbackScreenVM studentScreen,
            IPleaseWaitForJobsDialogVM pleaseWaitForTasksDialogVM,
            IListOfVideoDevicesVM listOfVideoDevicesVM,
            Lazy<IHelpVM> helpVM,
            Lazy<ISettingsVM> settingsVM,
            Lazy<IAnalysisVM> analysisVM,
            Lazy<IAssessmentVM> assessmentVM,
            IMainMenuVM mainMenuVM,
            Lazy<ITestReportModeVM> testReportModeVM,
            ISystemStateModel systemStateModel,
            IToastVM toastVM,
            Lazy<ICaptureModel> captureModel,
            Lazy<ICanStartBufferingService> canStartBufferingService)
        {
            MainMenu = mainMenuVM;
            _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));
            _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _persistenceModel.Error += OnDatabaseError;
            Dialogs = dialogsVM;
            FeedbackScreen = studentScreen;
            PleaseWaitForJobsDialogVM = pleaseWaitForTasksDialogVM;
            _applicationModel.RequestsCloseMainWindow += OnApplicationModel_OnRequestsCloseMainWindow;
            _listOfVideoDevices = listOfVideoDevicesVM;
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _canStartBufferingService = canStartBufferingService ?? throw new ArgumentNullException(nameof(canStartBufferingService));

            _helpLazy = helpVM;
            _settingsLazy = settingsVM;
            _analysisLazy = analysisVM;
            _assessmentLazy = assessmentVM;
            _testReportModeLazy = testReportModeVM;
            ToastVM = toastVM;

            Log.VM.Debug("TelnoRenVM()");
            // Must come after MainMenu and FeedbackScreen are assigned, because the setter uses
            // both; it also makes the main menu the first screen.
            ActiveScreenState = TelnoRenProgramStateEnum.Menu;

            // Every session mode value pushed by the work model may switch the screen; keeping the
            // subscription in _cds lets Dispose end it.
            _cds.Add(_workModel.SessionMode.SubCatchLog(OnWorkModel_OnWorkSessionStarted));

            // The handler is attached before the current response is read, so a verification that
            // has already finished is handled at once and later ones arrive through the event.
            _licenseService.RemoteVerificationChanged += RemoteVerificationChanged;
            if (_licenseService.RemoteCheckResponse != null)
            {
                RemoteVerificationChanged(_licenseService.RemoteCheckResponse);
            }

            // Maps each product value to a name and passes it through the suffix step. An error is
            // logged and replaced by an empty sequence, so the title keeps its last value and
            // stops updating.
            _mainWindowTitleProp = productModel.Product
                .Select(ProductEnumToName)
                .Select(AddMainWindowTitleSuffix)
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when retrieving the product name");
                    return Observable.Empty<string>();
                }).ToProperty(this, vm => vm.MainWindowTitle);
        }

        /// <summary>
        /// The base class raises the close request, which closes the main window.
        /// </summary>
        private void OnApplicationModel_OnRequestsCloseMainWindow()
        {
            RaiseCloseDialog();
        }

        private void OnDatabaseError(string e)
        {
            this.DataBaseError?.Invoke(e);
        }

        /// <summary>
        /// Returns to the menu and sends OpenSwingExplorerWindowMessage(false) through the default
        /// messenger to whoever listens.
        /// </summary>
        private void OnAnalysis_OnRequestExitAnalysisScreen()
        {
            ActiveScreenState = TelnoRenProgramStateEnum.Menu;
            Messenger.Default.Send(new OpenSwingExplorerWindowMessage(false));
        }

        private void OnAssessment_OnExistAssessmentRequested()
        {
            ActiveScreenState = TelnoRenProgramStateEnum.Menu;
        }

        private void OnTestReportMode_OnExitTestReportModeRequested()
        {
            ActiveScreenState = TelnoRenProgramStateEnum.Menu;
        }

        /// <summary>
        /// Only the ActiveScreenState setter changes this value, so it always matches the active
        /// state.
        /// </summary>
        public object ActiveScreenStateVM
        {
            get => _activeScreenStateVM;
            private set => this.RaiseAndSetIfChanged(ref _activeScreenStateVM, value);
        }

        public IMainMenuVM MainMenu { get; }

        /// <summary>
        /// The settings view model is created on first read of this property.
        /// </summary>
        public ISettingsVM Settings => _settingsLazy.Value;

        public string MainWindowTitle => _mainWindowTitleProp.Value;

        public IWorkModel WorkModel => _workModel;

        public IHelpVM Help => _helpLazy.Value;

        public IFeedbackScreenVM FeedbackScreen { get; }

        public IPleaseWaitForJobsDialogVM PleaseWaitForJobsDialogVM { get; }

        public IToastVM ToastVM { get; }

        /// <summary>
        /// RaiseAndSetIfChanged skips the notification when the value is unchanged, but the rest of
        /// the setter still runs. Entering Analysis twice therefore assigns the same view model
        /// again and clears the video control again.
        /// </summary>
        public TelnoRenProgramStateEnum ActiveScreenState
        {
            get => _activeScreenState;
            private set
            {
                this.RaiseAndSetIfChanged(ref _activeScreenState, value);

                // The main menu counts as shown only in the Menu state.
                MainMenu.IsShown = value == TelnoRenProgramStateEnum.Menu;
                // The feedback screen's video control is cleared on every switch, so the screen
                // that is entered has to supply it again.
                FeedbackScreen.VideoImageControl = null;

                switch (value)
                {
                    case TelnoRenProgramStateEnum.Menu:
                        // Only a NullReferenceException whose stack trace mentions ReactiveUI is
                        // swallowed; any other exception propagates to the caller.
                        try // hack: ignore a NullReferenceException raised inside ReactiveUI
                        {
                            ActiveScreenStateVM = MainMenu;
                        }
                        catch (NullReferenceException e) when(e.StackTrace?.Contains("ReactiveUI") ?? false)
                        {
                        }
                        break;
                    case TelnoRenProgramStateEnum.Analysis:
                        // The first read creates the analysis view model. The flag keeps the exit
                        // handler attached once, because this state can be entered many times.
                        var analysis = _analysisLazy.Value;
                        if (!_analysisEventSubscribed)
                        {
                            analysis.RequestExitAnalysisScreen += OnAnalysis_OnRequestExitAnalysisScreen;
                            _analysisEventSubscribed = true;
                        }
                        ActiveScreenStateVM = analysis; 
                        break;
                    case TelnoRenProgramStateEnum.Assessment:
                        var assessment = _assessmentLazy.Value;
                        if (!_assessmentEventSubscribed)
                        {
                            assessment.ExistAssessmentRequested += OnAssessment_OnExistAssessmentRequested;
                            _assessmentEventSubscribed = true;
                        }
                        ActiveScreenStateVM = assessment; 
                        break;
                    case TelnoRenProgramStateEnum.TestReportMode:
                        var testReportMode = _testReportModeLazy.Value;
                        if (!_testReportModeEventSubscribed)
                        {
                            testReportMode.ExitTestReportModeRequested += OnTestReportMode_OnExitTestReportModeRequested;
                            _testReportModeEventSubscribed = true;
                        }
                        ActiveScreenStateVM = testReportMode;
                        break;
                    case TelnoRenProgramStateEnum.Help:
                        ActiveScreenStateVM = Help;
                        break;
                    default:
                        // By the time this throws, the backing field has already been set and the
                        // change notified.
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        /// <summary>
        /// A null mode is ignored. Analysis opens its screen and may start buffering, Assessment
        /// opens its screen and always starts capture, and TestResult only switches the screen. Any
        /// other value throws inside the subscription callback.
        /// </summary>
        private void OnWorkModel_OnWorkSessionStarted(
            SessionModeEnum? sessionMode)
        {
            if (sessionMode == null)
            {
                return;
            }

            switch (sessionMode.Value)
            {
                case SessionModeEnum.Analysis:
                    ActiveScreenState = TelnoRenProgramStateEnum.Analysis;
                    // Auto-start depends on a license feature flag read at the moment the session
                    // starts.
                    if (_productModel.Features.Licenses.AutoStartBuffering.Value)
                    {
                        AutoStartBuffering();
                    }
                    break;
                case SessionModeEnum.Assessment:
                    ActiveScreenState = TelnoRenProgramStateEnum.Assessment;
                    _systemStateModel.StartCapture();
                    break;
                case SessionModeEnum.TestResult:
                    ActiveScreenState = TelnoRenProgramStateEnum.TestReportMode;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sessionMode), sessionMode, null);
            }
        }

        /// <summary>
        /// The setup is checked against all capture sources before capture starts. No enabled
        /// source, or a failed setup validation, is logged and capture is skipped. Any other
        /// exception is logged as a warning and capture starts anyway. For example, a
        /// CaptureModelExceptionType with a type other than NoCaptureSourceEnabled fails the first
        /// filter, reaches the general catch, and buffering still starts.
        /// </summary>
        private void AutoStartBuffering()
        {
            try
            {
                // Reading Value here creates the capture model and the buffering service, if they
                // do not exist yet.
                _canStartBufferingService.Value.CheckCaptureSetup(_captureModel.Value.CaptureSources.Items.ToList());
            }
            catch (CaptureModelExceptionType e) when (e.ExceptionType == CaptureModelExceptionTypeEnum.NoCaptureSourceEnabled)
            {
                Log.VM.Info("Not starting buffering on entering Analysis: no capture source is enabled");
                return;
            }
            catch (CaptureSetupValidationException e)
            {
                Log.VM.Info($"Not starting buffering on entering Analysis: the capture setup is not ready ({e.Reason})");
                return;
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "The capture setup check failed on entering Analysis; starting buffering anyway");
            }

            _systemStateModel.StartCapture();
        }

        /// <summary>
        /// Returns its argument unchanged, so the title equals the product name.
        /// </summary>
        private string AddMainWindowTitleSuffix(string arg)
        {
            return arg;
        }

        public IDialogsVM Dialogs { get; }

        public IListOfVideoDevicesVM ListOfVideoDevices => _listOfVideoDevices;

        /// <summary>
        /// The early return makes repeated calls harmless. The finally block marks the object
        /// disposed even if an unsubscribe throws, so a second call does not retry.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cds.Dispose();
                // IsValueCreated guards against building the Analysis, Assessment or test report view model
                // just to unsubscribe from it.
                if (_analysisLazy.IsValueCreated)
                {
                    _analysisLazy.Value.RequestExitAnalysisScreen -= OnAnalysis_OnRequestExitAnalysisScreen;
                }
                if (_assessmentLazy.IsValueCreated)
                {
                    _assessmentLazy.Value.ExistAssessmentRequested -= OnAssessment_OnExistAssessmentRequested;
                }
                if (_testReportModeLazy.IsValueCreated)
                {
                    _testReportModeLazy.Value.ExitTestReportModeRequested -= OnTestReportMode_OnExitTestReportModeRequested;
                }
                // These three removals match the handlers attached in the constructor.
                _licenseService.RemoteVerificationChanged -= RemoteVerificationChanged;
                _persistenceModel.Error -= OnDatabaseError;
                _applicationModel.RequestsCloseMainWindow -= OnApplicationModel_OnRequestsCloseMainWindow;
                // Ends the title subscription to the product stream.
                _mainWindowTitleProp.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Passes the sender on to the application model, which decides how the exit proceeds.
        /// </summary>
        public void RequestExitApplication(object sender)
        {
            _applicationModel?.RequestExit(sender);
        }

        /// <summary>
        /// Runs once from the constructor if a response already exists, and again on each
        /// verification change, so one of the dialogs below may be requested again every time.
        /// </summary>
        private void RemoteVerificationChanged(Response? response)
        {
            if (response == null)
            {
                Log.VM.Info("License check has no remote response");
            }
            else
            {
                Log.VM.Info($"License check was: {response.GetLicenseStatus()}");
            }

            // The license dialog opens for any of three warning states, or whenever IsValid is
            // false. For example, WarnInvalidLicense opens it even when IsValid returns true.
            var state = LicenseService.GetLicenseState(_licenseService);
            bool show = state == LicenseInfoStatesEnum.WarnLicenseServerUnreachable ||
                        state == LicenseInfoStatesEnum.WarnNoLicenseInstalled ||
                        state == LicenseInfoStatesEnum.WarnInvalidLicense;

            if (show || !_licenseService.IsValid())
            {
                Messenger.Default.Send(new TelnoRenDialogMessage(TelnoRenDialogsEnum.LicenseInformation));
                Log.VM.Warn("Showing license dialog because of a problem with the license");
            }

            // The upgrade dialog carries a localized message formatted with the product name. When
            // no upgrade is possible, only a warning is logged.
            if (_licenseService.IsNewVersionAvailable())
            {
                if (_licenseService.CanUpgrade())
                {
                    Log.VM.Info("Presenting new version available dialog.");
                    Messenger.Default.Send(new TelnoRenDialogMessage(
                        "New version available", Loc.Service.GetFormattedString("Dialog.NewVersion.Available", ProductInformation.ProductName), TelnoRenDialogsEnum.NewVersionAvailable));
                }
                else
                {
                    Log.VM.Warn("TODO Present teaser dialog here.");
                }
            }
        }


        
        
        private readonly IListOfVideoDevicesVM _listOfVideoDevices;
        private readonly ISystemStateModel _systemStateModel;
        /// <summary>
        /// Kept lazy so the capture model and the buffering check service are created only when
        /// auto-start buffering first runs.
        /// </summary>
        private readonly Lazy<ICaptureModel> _captureModel;
        private readonly Lazy<ICanStartBufferingService> _canStartBufferingService;
        private readonly PersistenceModel _persistenceModel;
        private readonly IWorkModel _workModel;

        /// <summary>
        /// Dispose reads these only when IsValueCreated is true, so view models that were never
        /// shown are never created.
        /// </summary>
        private readonly Lazy<IAnalysisVM> _analysisLazy;
        private readonly Lazy<IAssessmentVM> _assessmentLazy;
        private readonly Lazy<ITestReportModeVM> _testReportModeLazy;
        private readonly Lazy<ISettingsVM> _settingsLazy;
        private readonly Lazy<IHelpVM> _helpLazy;
        /// <summary>
        /// Each flag is set once its exit handler is attached and is never reset, including during
        /// Dispose.
        /// </summary>
        private bool _analysisEventSubscribed;
        private bool _assessmentEventSubscribed;
        private bool _testReportModeEventSubscribed;
        /// <summary>
        /// Set in Dispose's finally block and checked at its start.
        /// </summary>
        private bool _isDisposed;
    }
}
