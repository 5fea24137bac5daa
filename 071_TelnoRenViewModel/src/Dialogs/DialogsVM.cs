/*
 * Turns dialog requests into UI events, each carrying a view model that is built on the spot or
 * resolved lazily. Requests arrive either as Messenger.Default messages registered in the
 * constructor or as direct public calls. Most handlers take _syncRoot, skip the request if
 * _openDialogsList already holds the same dialog type, and raise their event inside an
 * OpenNewDialog scope. Synchronous dialogs then read their answer back from the view model or
 * event args once the handler returns. Message and new-version requests that arrive before the UI
 * has subscribed are queued in _pendingDialogs and replayed by ShowPendingDialogs. The body-weight
 * dialog waits, through an Rx subscription, for live force data when none is flowing yet.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Analysis;
using TelnoRen.Model.Interfaces.Messages.DataBoxes;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Onboarding;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.DataSharing;
using TelnoRen.ViewModel.Dialogs.Analysis;
using TelnoRen.ViewModel.Dialogs.Content;
using TelnoRen.ViewModel.Dialogs.DataBoxes;
using TelnoRen.ViewModel.Dialogs.General;
using TelnoRen.ViewModel.Dialogs.Licensing;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;
using TelnoRen.ViewModel.Interfaces.Dialogs.Content;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.General;
using TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding;
using TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Licensing;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;
using TelnoRen.ViewModel.Interfaces.Onboarding;
using TelnoRen.ViewModel.Interfaces.Privacy;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Dialogs.Users;
using TelnoRen.ViewModel.Licensing;
using TelnoRen.ViewModel.Privacy;
using TelnoRen.ViewModel.Replay.Recordings;
using TelnoRen.ViewModel.Replay.Users;
using TelnoRen.ViewModel.Settings.Display;
using TelnoRen.ViewModel.Settings.General;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class DialogsVM : IDialogsVM
{
    /// <summary>
    /// Raised with the new entry count of _openDialogsList after every RegisterOpenDialog and
    /// UnregisterOpenDialog call.
    /// </summary>
    public event Action<int> OpenDialogsChanged;
    public event Action<INewVersionAvailableDialogVM> OpenNewVersionAvailableDialog;
    public event Action<ILicenseDialogVM> OpenLicenseDialog;
    public event EventHandler<OpenLightingControlConfigurationDialogEventArgs>
        OpenLightingControlConfigurationDialog;
    public event EventHandler<OpenSensorPlateConfigurationDialogEventArgs> OpenSensorPlateConfigurationDialog;
    public event EventHandler<OpenUserChoiceDialogEventArgs> OpenUserChoiceDialog;
    public event EventHandler<OpenFileBrowserDialogEventArgs> OpenFileBrowserDialog;
    public event EventHandler<OpenNewFileBrowserDialogEventArgs> OpenNewFileBrowserDialog;
    public event EventHandler<OpenBrowseDirectoryDialogEventArgs> OpenBrowseDirectoryDialog;
    public event EventHandler<OpenPleaseWaitDialogEventArgs> OpenPleaseWaitDialog;
    public event EventHandler<OpenChooseNewStudentOrGroupDialogEventArgs> OpenChooseNewStudentOrGroupDialog;
    public event EventHandler<OpenCreateOrEditStudentDialogEventArgs> OpenCreateOrEditStudentDialog;
    public event EventHandler<OpenCreateOrEditGroupDialogEventArgs> OpenCreateOrEditGroupDialog;
    public event EventHandler<OpenSelectStudentOrGroupDialogEventArgs> OpenSelectStudentOrGroupDialog;
    public event EventHandler<OpenSelectRecordingsToImportDialogEventArgs> OpenSelectRecordingsToImportDialog;
    public event EventHandler<OpenProcessImportRecordingsDialogEventArgs> OpenProcessImportRecordingsDialog;
    public event EventHandler<OpenSelectStudentImportRecordingsDialogEventArgs>
        OpenSelectStudentImportRecordingsDialog;
    public event EventHandler<OpenKeyMetricsMissingDialogEventArgs> OpenKeyMetricsMissingDialog;
    public event EventHandler<OpenExportDataDialogEventArgs> OpenExportDataDialog;
    public event EventHandler<OpenBodyweightDialogEventArgs> OpenBodyweightDialog;
    public event EventHandler<OpenDataSharingConsentDialogEventArgs> OpenDataSharingConsentDialog;
    public event EventHandler<Interfaces.Dialogs.Content.PromoteDownloadableRecordingEventArgs> OpenDownloadableRecordingDialog;
    public event EventHandler<Interfaces.Dialogs.Onboarding.OnboardingGuideEventArgs> OpenOnboardingGuideDialog;
    public event EventHandler<OpenPrivacyDialogEventArgs> OpenPrivacyDialog;
    public event EventHandler<OpenMessageDialogEventArgs> OpenMessageDialog;
    public event EventHandler<OpenQuestionDialogEventArgs> OpenQuestionDialog;

    private readonly IApplicationModel _applicationModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IOnboardingGuideModel _onboardingGuideModel;
    private readonly ILicenseService _licenseService;
    /// <summary>
    /// Holds one entry per registered open dialog, and the same type can appear more than once.
    /// HasOpenDialog tests membership here, and OpenDialogs reports the entry count, duplicates
    /// included.
    /// </summary>
    private readonly System.Collections.Generic.List<TelnoRenDialogsEnum> _openDialogsList = [];
    /// <summary>
    /// Holds requests that found no UI subscriber for their event. ShowPendingDialogs sends them
    /// back through ShowDialogMessageReceived.
    /// </summary>
    private readonly System.Collections.Generic.List<Model.Interfaces.Messages.TelnoRenDialogMessage> _pendingDialogs = [];
    /// <summary>
    /// Lazy, so the live analysis models are created only when a dialog that needs them is first
    /// opened.
    /// </summary>
    private readonly Lazy<IAnalysisLiveModel> _analysisLiveModelLazy;
    private readonly Lazy<AnalysisEntriesLiveModel> _analysisEntriesLiveModelLazy;
    /// <summary>
    /// Set once the new-version event has been raised. The view model's CloseDialog event clears it
    /// through Vm_CloseDialog, so only one new-version dialog is offered until then.
    /// </summary>
    private bool _newVersionDialogHasOpened;

    /// <summary>
    /// Shared lock for most handlers. Events are raised while it is held, so a UI handler that
    /// blocks until its dialog closes keeps other threads' requests waiting. C# locks are
    /// re-entrant, so a nested request on that same thread still gets through.
    /// </summary>
    private readonly object _syncRoot;

    // HEALTH-1127: Lock to ensure only one PleaseWaitDialog opens at a time (prevents zombie dialogs)
    private readonly object _pleaseWaitDialogSync = new();

    /// <summary>
    /// Passed only to LicenseDialogVM.
    /// </summary>
    private readonly ILicensedProductModel _productModel;
    private readonly UnitValueVMFactory _unitValueVMFactory;
    private readonly ISensorPlateVersionModel _sensorPlateVersionModel;
    private readonly ISensorPlateLayoutSettingsModel _sensorPlateLayoutSettingsModel;
    private readonly Lazy<IChooseNewStudentOrGroupVM> _chooseNewStudentOrGroupVMLazy;
    private readonly Lazy<ICreateOrEditStudentVM> _createOrEditStudentVMLazy;
    private readonly Lazy<ICreateOrEditGroupVM> _createOrEditGroupVMLazy;
    private readonly Lazy<ISelectStudentOrGroupDialogVM> _selectStudentOrGroupVMLazy;
    private readonly Lazy<IImportVideoVM> _importVideoVMLazy;
    private readonly IFeatureFlagsModel _featureFlagsModel;
    private readonly MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence.IUnitOfWork _unitOfWork;
    private readonly ISchedulers _schedulers;
    private readonly ITsvDataExporter _tsvDataExporter;
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IUserWeightModel _userWeightModel;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    /// <summary>
    /// Holds the pending force-data subscription for the body-weight dialog. Assigning a new
    /// Disposable disposes the previous subscription.
    /// </summary>
    private readonly SerialDisposable _bodyweightDialogWaitingForForceData = new();
    /// <summary>
    /// True while a force-data wait is active, so repeated body-weight requests don't stack up
    /// subscriptions. Written under _syncRoot.
    /// </summary>
    private bool _isBodyweightDialogWaitingForForceData;
    private readonly ISystemStateModel _systemStateModel;
    private readonly AnalysisLiveSourceFromDeviceFactory _analysisLiveSourceFactory;
    private readonly Lazy<ITakeStatsModel> _takeStatsModelLazy;
    private readonly Lazy<IDownloadableRecordingModel> _downloadableContentModelLazy;
    private readonly IMessageDialogService _messageDialogService;

    /// <summary>
    /// Dependencies arrive ready-built apart from the Lazy ones, which defer creating view models
    /// and models until their dialog first opens.
    /// </summary>
    public DialogsVM(IApplicationModel applicationModel, ISettingsModel settingsModel,
        ILicenseService licenseService, Lazy<IAnalysisLiveModel> analysisLiveModelLazy,
        Lazy<AnalysisEntriesLiveModel> analysisEntriesLiveModelLazy,
        ILicensedProductModel productModel, UnitValueVMFactory unitValueVMFactory,
        ISensorPlateVersionModel sensorPlateVersionModel, ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
        ISchedulers schedulers, AnalysisLiveSourceFromDeviceFactory analysisLiveSourceFactory,
        Lazy<IChooseNewStudentOrGroupVM> chooseNewStudentOrGroupVM, Lazy<ICreateOrEditStudentVM> createOrEditStudentVM,
        Lazy<ICreateOrEditGroupVM> createOrEditGroupVM, Lazy<ISelectStudentOrGroupDialogVM> selectStudentOrGroupVM,
        Lazy<IImportVideoVM> importVideoVM, IFeatureFlagsModel featureFlagsModel, MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence.IUnitOfWork unitOfWork,
        ITsvDataExporter tsvDataExporter, IPleaseWaitModel pleaseWaitModel,
        IActiveStudentService activeStudentService, IUserWeightModel userWeightModel, IForcePlateDevicesModel forcePlateDevicesModel, ISystemStateModel systemStateModel, Lazy<ITakeStatsModel> takeStatsModelLazy, Lazy<IDownloadableRecordingModel> downloadableContentModelLazy, IOnboardingGuideModel onboardingGuideModel, IMessageDialogService messageDialogService)
    {
        // Assigned before the null checks, unlike the other fields.
        _messageDialogService = messageDialogService;

        // Any failed check throws before a field is set or a message handler is registered, so a
        // half-built instance never receives messages.
        ArgumentNullException.ThrowIfNull(analysisLiveModelLazy);
        ArgumentNullException.ThrowIfNull(analysisEntriesLiveModelLazy);
        ArgumentNullException.ThrowIfNull(unitValueVMFactory);
        ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
        ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(analysisLiveSourceFactory);
        ArgumentNullException.ThrowIfNull(featureFlagsModel);
        ArgumentNullException.ThrowIfNull(tsvDataExporter);
        ArgumentNullException.ThrowIfNull(pleaseWaitModel);
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(userWeightModel);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ArgumentNullException.ThrowIfNull(takeStatsModelLazy);
        ArgumentNullException.ThrowIfNull(downloadableContentModelLazy);
        ArgumentNullException.ThrowIfNull(onboardingGuideModel);


        Log.VM.Debug("Creating DialogsVM and hooking up events to system.");

        _applicationModel = applicationModel;
        _settingsModel = settingsModel;
        _licenseService = licenseService;
        _analysisLiveModelLazy = analysisLiveModelLazy;
        _analysisEntriesLiveModelLazy = analysisEntriesLiveModelLazy;
        _productModel = productModel;
        _unitValueVMFactory = unitValueVMFactory;
        _sensorPlateVersionModel = sensorPlateVersionModel;
        _sensorPlateLayoutSettingsModel = sensorPlateLayoutSettingsModel;
        _schedulers = schedulers;
        _analysisLiveSourceFactory = analysisLiveSourceFactory;
        _chooseNewStudentOrGroupVMLazy = chooseNewStudentOrGroupVM;
        _createOrEditStudentVMLazy = createOrEditStudentVM;
        _createOrEditGroupVMLazy = createOrEditGroupVM;
        _selectStudentOrGroupVMLazy = selectStudentOrGroupVM;
        _importVideoVMLazy = importVideoVM;
        _featureFlagsModel = featureFlagsModel;
        _unitOfWork = unitOfWork;
        _tsvDataExporter = tsvDataExporter;
        _pleaseWaitModel = pleaseWaitModel;
        _activeStudentService = activeStudentService;
        _userWeightModel = userWeightModel;
        _forcePlateDevicesModel = forcePlateDevicesModel;
        _systemStateModel = systemStateModel;
        _takeStatsModelLazy = takeStatsModelLazy;
        _downloadableContentModelLazy = downloadableContentModelLazy;
        _onboardingGuideModel = onboardingGuideModel;

        // Created before the Register calls, because any handler may run as soon as its message
        // type is registered.
        _syncRoot = new object();

        // Messenger.Default invokes a handler on the thread that sends the message, so each
        // handler below runs on its sender's thread unless it marshals itself.
        Messenger.Default.Register<ShowPleaseWaitDialogMessage>(this, ShowDialogPleaseWaitReceived);
        Messenger.Default.Register<TelnoRenDialogMessage>(this, ShowDialogMessageReceived);
        Messenger.Default.Register<TelnoRenQuestionDialogMessage>(this, ShowQuestionDialog);
        Messenger.Default.Register<ChooseNewStudentOrGroupMessage>(this, ShowChooseNewStudentOrGroupDialog);
        Messenger.Default.Register<CreateOrEditStudentMessage>(this, ShowCreateOrEditStudentDialog);
        Messenger.Default.Register<CreateOrEditGroupMessage>(this, ShowCreateOrEditGroupDialog);
        Messenger.Default.Register<SelectStudentOrGroupMessage>(this, ShowSelectStudentOrGroupDialog);
        Messenger.Default.Register<SelectRecordingsToImportMessage>(this, ShowSelectRecordingsToImportDialog);
        Messenger.Default.Register<ProcessImportRecordingsMessage>(this, ShowProcessImportRecordingsDialog);
        Messenger.Default.Register<SelectStudentImportRecordingsMessage>(this,
            ShowSelectStudentImportRecordingsDialog);
        Messenger.Default.Register<KeyMetricsMissingDialogMessage>(this, ShowKeyMetricsMissingDialog);
        Messenger.Default.Register<ShowExportDataDialogMessage>(this, ShowExportDataDialog);
        Messenger.Default.Register<ShowBodyweightDialogMessage>(this, ShowBodyweightDialog);
        Messenger.Default.Register<DataSharingConsentDialogMessage>(this, ShowDataSharingConsentDialog);
        Messenger.Default.Register<Model.Interfaces.Content.PromoteDownloadableRecordingMessage>(this,
            ShowDownloadableContentDialog);
        Messenger.Default.Register<OnboardingGuideMessage>(this, ShowOnboardingGuideDialog);
        Messenger.Default.Register<PrivacyDialogMessage>(this, ShowPrivacyDialog);
    }

    /// <summary>
    /// Returns at once because the work runs on the thread pool. The event is therefore raised on a
    /// pool thread, and the UI subscriber has to marshal to the UI itself.
    /// </summary>
    private void ShowDialogPleaseWaitReceived(ShowPleaseWaitDialogMessage message)
    {
        // Each task holds _pleaseWaitDialogSync for as long as the event handler runs, so a second
        // message's task blocks until the first handler returns. Because this lock is not
        // _syncRoot, a waiting task does not hold up the other dialog handlers.
        Task.Run(() =>
        {
            // HEALTH-1127: Enforce singleton — only one PleaseWaitDialog at a time
            lock (_pleaseWaitDialogSync)
                using (OpenNewDialog(TelnoRenDialogsEnum.PleaseWaitDialog))
                {
                    // With no subscriber, the message is dropped rather than queued in
                    // _pendingDialogs.
                    if (OpenPleaseWaitDialog != null)
                    {
                        // The cancel button and progress bar are always enabled here. The
                        // message's own OnCancel callback is what runs on cancel.
                        var vm = new PleaseWaitDialogVM(message, showCancelButton: true,
                            enableProgressBar: true, onCancel: message.OnCancel);
                        Log.VM.Debug("Raising dialog event.");
                        OpenPleaseWaitDialog.Invoke(this, new OpenPleaseWaitDialogEventArgs(vm));
                    }
                }
        })
        .ForgetAsync();
    }

    /// <summary>
    /// Dispatches generic dialog messages from the messenger and from ShowPendingDialogs. Any
    /// DialogType not listed is silently ignored.
    /// </summary>
    private void ShowDialogMessageReceived(TelnoRenDialogMessage telnoRenDialogMessage)
    {
        switch (telnoRenDialogMessage.DialogType)
        {
            case TelnoRenDialogsEnum.NewVersionAvailableDialog:
                ShowNewVersionAvailableDialog(telnoRenDialogMessage);
                break;

            case TelnoRenDialogsEnum.LicenseDialog:
                ShowLicenseDialog();
                break;

            case TelnoRenDialogsEnum.ErrorDialog:
            case TelnoRenDialogsEnum.WarningDialog:
            case TelnoRenDialogsEnum.SuccessDialog:
                ShowMessageDialog(telnoRenDialogMessage);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// True while at least one request is waiting for a UI subscriber.
    /// </summary>
    public bool HasPendingDialogs => _pendingDialogs.Count > 0;

    /// <summary>
    /// Linear search of the registered types. Each handler checks only its own type, so different
    /// dialogs can be open together.
    /// </summary>
    public bool HasOpenDialog(TelnoRenDialogsEnum dialogType)
    {
        return _openDialogsList.Contains(dialogType);
    }

    /// <summary>
    /// Returns a new DialogHelper bound to this instance for the given type. Callers wrap the event
    /// raise in a using block, so the scope is disposed when the handler returns or throws.
    /// </summary>
    public IDisposable OpenNewDialog(TelnoRenDialogsEnum dialogType)
    {
        return new DialogHelper(dialogType, this);
    }

    /// <summary>
    /// Runs under _syncRoot and has no already-open check, so several message dialogs of one type
    /// can be raised one after another. With no subscriber, the message is queued, and the
    /// OpenNewDialog scope is still entered and disposed around that queuing.
    /// </summary>
    public void ShowMessageDialog(TelnoRenDialogMessage msg)
    {
        lock (_syncRoot)
        {
            using (OpenNewDialog(msg.DialogType))
            {
                if (OpenMessageDialog != null)
                {
                    // Only Title and FriendlyDescription go to the view model. The severity
                    // travels separately in the event args.
                    var vm = new MessageDialogVM(msg.Title, msg.FriendlyDescription);
                    OpenMessageDialog(this, new OpenMessageDialogEventArgs(vm, GetMessageDialogType(msg)));
                }
                else
                    _pendingDialogs.Add(msg);
            }
        }
    }

    /// <summary>
    /// Maps the three message types to a severity. Any other type, possible because
    /// ShowMessageDialog is public, falls back to Info. For example, WarningDialog gives
    /// MessageDialogType.Warning.
    /// </summary>
    private static MessageDialogType GetMessageDialogType(TelnoRenDialogMessage msg) =>
        msg.DialogType switch
        {
            TelnoRenDialogsEnum.ErrorDialog   => MessageDialogType.Error,
            TelnoRenDialogsEnum.WarningDialog => MessageDialogType.Warning,
            TelnoRenDialogsEnum.SuccessDialog => MessageDialogType.Success,
            _                                       => MessageDialogType.Info
        };

    /// <summary>
    /// Raised with the message itself as sender, not this instance. The answer is read right after
    /// Invoke, so it is only meaningful if the handler completes the dialog before returning.
    /// </summary>
    private void ShowQuestionDialog(TelnoRenQuestionDialogMessage telnoRenDialogMessage)
    {
        lock (_syncRoot)
        {
            using (OpenNewDialog(TelnoRenDialogsEnum.QuestionDialog))
            {
                var vm = new QuestionVM(telnoRenDialogMessage.Title, telnoRenDialogMessage.FriendlyDescription,
                    telnoRenDialogMessage.Buttons, telnoRenDialogMessage.ButtonTexts, telnoRenDialogMessage.ShowAsWarning);

                OpenQuestionDialog?.Invoke(telnoRenDialogMessage, new OpenQuestionDialogEventArgs(vm));

                // Writes the answer back onto the message so the sender can read it after Send
                // returns. It then forwards the answer to the optional notification callback.
                telnoRenDialogMessage.Result = vm.Result;
                // Runs even when no handler was attached, in which case it receives whatever
                // QuestionVM holds before any answer.
                telnoRenDialogMessage.NotificationMessage?.Execute(vm.Result);
            }
        }
    }

    /// <summary>
    /// Takes no lock. Without a remote check response it returns silently and the request is
    /// neither shown nor queued.
    /// </summary>
    public void ShowNewVersionAvailableDialog(TelnoRenDialogMessage telnoRenDialogMessage)
    {
        var response = _licenseService.RemoteCheckResponse;
        if (response == null)
        {
            return;
        }

        // For example, the first call raises the event and sets the flag. A second call only logs,
        // and a call made after the view model raises CloseDialog opens the dialog again.
        if (_newVersionDialogHasOpened)
        {
            Log.VM.Warn("not showing dialog since already visible");
            return;
        }

        var newVersionAvailableDialogVM = new NewVersionAvailableDialogVM(response, _applicationModel);
        // Hooked before the event is raised, so a close inside the handler already resets the
        // flag.
        newVersionAvailableDialogVM.CloseDialog += Vm_CloseDialog;

        if (OpenNewVersionAvailableDialog != null)
        {
            OpenNewVersionAvailableDialog(newVersionAvailableDialogVM);
            _newVersionDialogHasOpened = true;
        }
        else
        {
            // The queued message later goes back through ShowDialogMessageReceived, which calls
            // this method again and builds a fresh view model.
            _pendingDialogs.Add(telnoRenDialogMessage);
        }
    }

    private void Vm_CloseDialog()
    {
        _newVersionDialogHasOpened = false;
    }

    /// <summary>
    /// Copies the queue and clears it before replaying. Requests that still find no subscriber are
    /// re-added to the now-empty list instead of modifying the list being enumerated, which would
    /// throw.
    /// </summary>
    public void ShowPendingDialogs()
    {
        try
        {
            var tmpList = _pendingDialogs.ToList();
            _pendingDialogs.Clear();
            foreach (var vm in tmpList)
            {
                ShowDialogMessageReceived(vm);
            }
        }
        catch (Exception e)
        {
            // An exception stops the loop. The remaining copied messages are neither shown nor put
            // back into the queue.
            Log.VM.Error(e);
        }
    }

    /// <summary>
    /// The whole check-and-open sequence is handed to MainUiThreadInvoke, so the already-open test
    /// and the event raise happen inside that delegate.
    /// </summary>
    public void ShowLicenseDialog()
    {
        ThreadingDiscipline.Instance.MainUiThreadInvoke(() =>
        {
            lock (_syncRoot)
            {
                //only show one license dialog at a time
                if (HasOpenDialog(TelnoRenDialogsEnum.LicenseDialog))
                {
                    Log.VM.Warn("not showing dialog since already visible");
                    return;
                }

                // Usings dispose in reverse order, so the view model is disposed after the scope.
                // Either way, the UI handler must be finished with the view model before it
                // returns.
                using (OpenNewDialog(TelnoRenDialogsEnum.LicenseDialog))
                using (var vm = new LicenseDialogVM(_licenseService, _productModel, _applicationModel))
                    OpenLicenseDialog?.Invoke(vm);
            }
        });
    }

    /// <summary>
    /// Only the already-open check runs under _syncRoot. Building the view model and raising the
    /// event happen outside the lock, and .Value forces creation of both live analysis models on
    /// first use.
    /// </summary>
    public void ShowSensorPlateConfigurationDialog(ISensorPlateDeviceVM sensorPlateDeviceVM)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.SensorPlateConfiguration))
            {
                Log.VM.Warn("Already open.");
                return;
            }
        }


        // The scope is opened before the view model is built. Usings dispose in reverse order, so
        // the scope is disposed first and the view model afterwards.
        var scope = OpenNewDialog(TelnoRenDialogsEnum.SensorPlateConfiguration);
        using (var vm = new SensorPlateConfigurationDialogVM(sensorPlateDeviceVM,
                   _analysisLiveModelLazy.Value, _analysisEntriesLiveModelLazy.Value,
                   _settingsModel.Gui, _unitValueVMFactory,
                   _sensorPlateVersionModel, _sensorPlateLayoutSettingsModel, _analysisLiveSourceFactory, _schedulers, _messageDialogService))
        using (scope)
            OpenSensorPlateConfigurationDialog?.Invoke(this, new OpenSensorPlateConfigurationDialogEventArgs(vm));
    }

    /// <summary>
    /// Returns null when nothing handles the event. Otherwise it returns the FileBrowserResult the
    /// handler filled in.
    /// </summary>
    public FileBrowserResult ShowBrowseFileDialog()
    {
        lock (_syncRoot)
        {
            using (OpenNewDialog(TelnoRenDialogsEnum.BrowseFileDialog))
            {
                if (OpenFileBrowserDialog != null)
                {
                    var result = new FileBrowserResult();
                    OpenFileBrowserDialog(this, new OpenFileBrowserDialogEventArgs(result));
                    return result;
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Registers under the same BrowseFileDialog type as ShowBrowseFileDialog. The empty-string
    /// defaults are passed straight to the event args.
    /// </summary>
    public FileBrowserResult ShowNewFileDialog(string defaultFileName = "", string defaultExtension = "",
        string helpText = "")
    {
        lock (_syncRoot)
        {
            using (OpenNewDialog(TelnoRenDialogsEnum.BrowseFileDialog))
            {
                if (OpenNewFileBrowserDialog != null)
                {
                    var result = new FileBrowserResult();
                    OpenNewFileBrowserDialog(this,
                        new OpenNewFileBrowserDialogEventArgs(result, defaultFileName, defaultExtension, helpText));
                    return result;
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Runs on the thread pool and raises the event there. A missing handler faults the returned
    /// Task with InvalidOperationException rather than returning null.
    /// </summary>
    public Task<BrowseDirectoryResult> ShowBrowseDirectoryDialogAsync()
    {
        return Task.Run(() =>
        {
            lock (_syncRoot)
            {
                using (OpenNewDialog(TelnoRenDialogsEnum.BrowseDirectoryDialog))
                {
                    if (OpenBrowseDirectoryDialog == null)
                        throw new InvalidOperationException("No GUI event handler to show dialog.");

                    var args = new OpenBrowseDirectoryDialogEventArgs();
                    OpenBrowseDirectoryDialog.Invoke(this, args);
                    return args.Result;
                }
            }
        });
    }


    /// <summary>
    /// Answers No when nothing handles the event. Otherwise it returns the choice recorded in the
    /// view model after the handler returns.
    /// </summary>
    public MessageBoxResult ShowUserChoiceDialog(string header, string text, MessageBoxButton buttons)
    {
        lock (_syncRoot)
        {
            using (OpenNewDialog(TelnoRenDialogsEnum.UserChoiceDialog))
            {
                if (OpenUserChoiceDialog != null)
                {
                    var vm = new UserChoiceVM(header, text, buttons);
                    OpenUserChoiceDialog(this, new OpenUserChoiceDialogEventArgs(vm));
                    return vm.Result;
                }

                return MessageBoxResult.No;
            }
        }
    }

    /// <summary>
    /// The configuration view model comes from the caller; this method only guards against a second
    /// open and raises the event.
    /// </summary>
    public void ShowLightingControlConfigurationDialog(ILightingConfigureDialogVM vm)
    {
        lock (_syncRoot)
        {
            //only show one config dialog at a time
            if (HasOpenDialog(TelnoRenDialogsEnum.ConfigurationDialog))
            {
                Log.VM.Warn("Already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.ConfigurationDialog))
                OpenLightingControlConfigurationDialog?.Invoke(this,
                    new OpenLightingControlConfigurationDialogEventArgs(vm));
        }
    }

    /// <summary>
    /// Every open hands the UI the same lazily created view model, so its state carries over
    /// between openings.
    /// </summary>
    private void ShowChooseNewStudentOrGroupDialog(ChooseNewStudentOrGroupMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.ChooseNewStudentOrGroupDialog))
            {
                Log.VM.Warn("Choose new student or group dialog already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.ChooseNewStudentOrGroupDialog))
                OpenChooseNewStudentOrGroupDialog?.Invoke(this,
                    new OpenChooseNewStudentOrGroupDialogEventArgs(_chooseNewStudentOrGroupVMLazy.Value));
        }
    }

    /// <summary>
    /// Returns before StartMode when nothing is subscribed, so the shared view model is only
    /// re-initialised for the message when it will actually be shown.
    /// </summary>
    private void ShowCreateOrEditStudentDialog(CreateOrEditStudentMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.CreateOrEditStudentDialog))
            {
                Log.VM.Warn("Create or edit student dialog already open.");
                return;
            }

            if (OpenCreateOrEditStudentDialog == null)
            {
                return;
            }

            ICreateOrEditStudentVM vm = _createOrEditStudentVMLazy.Value;
            // Configured from the message before the event is raised, so the dialog opens already
            // in the requested mode.
            vm.StartMode(message);

            using (OpenNewDialog(TelnoRenDialogsEnum.CreateOrEditStudentDialog))
                OpenCreateOrEditStudentDialog.Invoke(this, new OpenCreateOrEditStudentDialogEventArgs(vm));
        }
    }

    private void ShowCreateOrEditGroupDialog(CreateOrEditGroupMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.CreateOrEditGroupDialog))
            {
                Log.VM.Warn("Create or edit group dialog already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.CreateOrEditGroupDialog))
                OpenCreateOrEditGroupDialog?.Invoke(this,
                    new OpenCreateOrEditGroupDialogEventArgs(_createOrEditGroupVMLazy.Value));
        }
    }

    /// <summary>
    /// The view model is shared across openings, so both toolbar flags are set fresh each time. The
    /// import toolbar is always hidden, and the next-view toolbar follows the message.
    /// </summary>
    private void ShowSelectStudentOrGroupDialog(SelectStudentOrGroupMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.SelectStudentOrGroupDialog))
            {
                Log.VM.Warn("Select student or group dialog already open.");
                return;
            }

            _selectStudentOrGroupVMLazy.Value.SelectedStudentOrGroup.ShowImportToolbar = false;
            _selectStudentOrGroupVMLazy.Value.SelectedStudentOrGroup.ShowNextViewToolbar = message.ShowNextViewToolbar;

            using (OpenNewDialog(TelnoRenDialogsEnum.SelectStudentOrGroupDialog))
                OpenSelectStudentOrGroupDialog?.Invoke(this,
                    new OpenSelectStudentOrGroupDialogEventArgs(_selectStudentOrGroupVMLazy.Value));
        }
    }

    /// <summary>
    /// No view model is built. Title, AllowMultiple and the AfterSelectFiles callback are copied
    /// from the message into the event args.
    /// </summary>
    private void ShowSelectRecordingsToImportDialog(SelectRecordingsToImportMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.SelectRecordingsToImportDialog))
            {
                Log.VM.Warn("Import recordings/takes dialog already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.SelectRecordingsToImportDialog))
                OpenSelectRecordingsToImportDialog?.Invoke(this, new OpenSelectRecordingsToImportDialogEventArgs
                {
                    Title = message.Title,
                    AllowMultiple = message.AllowMultiple,
                    AfterSelectFiles = message.AfterSelectFiles,
                });
        }
    }

    /// <summary>
    /// Wraps the message's worker in a new ImportPleaseWaitVM for each request.
    /// </summary>
    private void ShowProcessImportRecordingsDialog(ProcessImportRecordingsMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.ProcessImportRecordingsDialog))
            {
                Log.VM.Warn("Process import recordings/takes dialog already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.ProcessImportRecordingsDialog))
                OpenProcessImportRecordingsDialog?.Invoke(this, new OpenProcessImportRecordingsDialogEventArgs(
                    new ImportPleaseWaitVM(message.Worker, _schedulers)));
        }
    }

    /// <summary>
    /// Passes the shared import view model together with the message's callback to run once a
    /// student is chosen.
    /// </summary>
    private void ShowSelectStudentImportRecordingsDialog(SelectStudentImportRecordingsMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.SelectStudentForImportRecordingsDialog))
            {
                Log.VM.Warn("Select student for import recordings/takes dialog already open.");
                return;
            }

            using (OpenNewDialog(TelnoRenDialogsEnum.SelectStudentForImportRecordingsDialog))
                OpenSelectStudentImportRecordingsDialog?.Invoke(this,
                    new OpenSelectStudentImportRecordingsDialogEventArgs(_importVideoVMLazy.Value,
                        message.StudentSelectedAction));
        }
    }

    /// <summary>
    /// The view model carries only the analysis result code from the message.
    /// </summary>
    private void ShowKeyMetricsMissingDialog(KeyMetricsMissingDialogMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.KeyMetricsMissingDialog))
            {
                Log.VM.Warn("Key metrics missing dialog already open.");
                return;
            }

            var vm = new KeyMetricsMissingVM() { AnalysisResultCode = message.AnalysisResultCode };

            using (OpenNewDialog(TelnoRenDialogsEnum.KeyMetricsMissingDialog))
                OpenKeyMetricsMissingDialog?.Invoke(this, new OpenKeyMetricsMissingDialogEventArgs(vm));
        }
    }

    /// <summary>
    /// Builds a new export view model for the message's takes on every open, resolving the take
    /// statistics model lazily.
    /// </summary>
    private void ShowExportDataDialog(ShowExportDataDialogMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.ExportDataDialog))
            {
                Log.VM.Warn("Export data dialog already open.");
                return;
            }

            var vm = new ExportDataDialogVM(message.TakesId, _featureFlagsModel, _pleaseWaitModel, _unitOfWork,
                _settingsModel, _tsvDataExporter, _takeStatsModelLazy.Value, _applicationModel);
            using (OpenNewDialog(TelnoRenDialogsEnum.ExportDataDialog))
                OpenExportDataDialog?.Invoke(this, new OpenExportDataDialogEventArgs(vm));
        }
    }

    /// <summary>
    /// Shows the dialog at once only if live analysis is running and a force-data stream exists.
    /// Otherwise it defers to the wait below, still under _syncRoot.
    /// </summary>
    private void ShowBodyweightDialog(ShowBodyweightDialogMessage message)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.BodyweightDialog))
            {
                Log.VM.Warn("Body Weight dialog already open.");
                return;
            }

            var analysisLiveModel = _analysisLiveModelLazy.Value;
            if (analysisLiveModel.IsRunning.Latest() is false || analysisLiveModel.ForceDataObs is null)
            {
                OpenBodyweightDialogWhenForceDataIsAvailable(analysisLiveModel, message);
                return;
            }

            // Starts taring the connected plates before the weight analysis is built over the live
            // force stream.
            _forcePlateDevicesModel.TareConnectedPlatesInBackground();
            var liveForceDataPerson = new AggregatingPersonWeightAnalysis(analysisLiveModel.LiveForceData(), _schedulers,
                _userWeightModel);
            var bodyweightDialogVM = new BodyweightDialogVM(_activeStudentService, _userWeightModel, _systemStateModel,
                liveForceDataPerson, _schedulers);
            using (OpenNewDialog(TelnoRenDialogsEnum.BodyweightDialog))
                OpenBodyweightDialog?.Invoke(this, new OpenBodyweightDialogEventArgs(bodyweightDialogVM));
        }
    }

    /// <summary>
    /// Called only from ShowBodyweightDialog while _syncRoot is held, which covers the flag test
    /// and set. A second deferred request while a wait is active is logged and dropped.
    /// </summary>
    private void OpenBodyweightDialogWhenForceDataIsAvailable(IAnalysisLiveModel analysisLiveModel,
        ShowBodyweightDialogMessage message)
    {
        if (_isBodyweightDialogWaitingForForceData)
        {
            Log.VM.Debug("Body weight dialog already waiting for live force data.");
            return;
        }

        Log.VM.Info("Body weight dialog requested before live force data is available, waiting for it.");
        // Set before subscribing, so a further request arriving before force data shows up is
        // dropped rather than subscribing again.
        _isBodyweightDialogWaitingForForceData = true;
        // Waits for force data, but stops as soon as the system state becomes anything other than
        // Live; that completion clears the flag through the third callback. Values are delivered
        // on the UI dispatcher.
        _bodyweightDialogWaitingForForceData.Disposable = analysisLiveModel.WhenForceDataAvailable()
            .TakeUntil(_systemStateModel.SystemStateObservable.Where(state =>
                state is not SystemStateEnum.Live))
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(_ =>
                {
                    StopWaitingForBodyweightForceData();
                    // The state is checked again because it may have changed between the force
                    // data arriving and this callback running on the dispatcher.
                    if (_systemStateModel.SystemState is not SystemStateEnum.Live)
                    {
                        return;
                    }

                    // Goes back through the full handler with the original message. If live
                    // analysis still isn't running, a new wait starts, since the flag was cleared
                    // just before.
                    ShowBodyweightDialog(message);
                },
                e =>
                {
                    Log.VM.Warn(e, "Stopped waiting for live force data for the body weight dialog.");
                    StopWaitingForBodyweightForceData();
                },
                StopWaitingForBodyweightForceData);
    }

    /// <summary>
    /// Shared by the value, error and completion paths of the wait. Takes _syncRoot so the flag
    /// write is ordered with the checks in ShowBodyweightDialog.
    /// </summary>
    private void StopWaitingForBodyweightForceData()
    {
        lock (_syncRoot)
        {
            _isBodyweightDialogWaitingForForceData = false;
        }
    }

    /// <summary>
    /// Builds a new consent view model from the settings and the data-sharing feature flag on every
    /// open.
    /// </summary>
    private void ShowDataSharingConsentDialog(DataSharingConsentDialogMessage a)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.DataSharingConsent))
            {
                Log.VM.Warn("Data sharing consent dialog already open.");
                return;
            }

            var vm = new DataSharingConsentVM(_settingsModel, _featureFlagsModel.DataSharing);
            using (OpenNewDialog(TelnoRenDialogsEnum.DataSharingConsent))
                OpenDataSharingConsentDialog?.Invoke(this, new OpenDataSharingConsentDialogEventArgs(vm));
        }
    }

    /// <summary>
    /// Resolves the downloadable recording model lazily and builds a new promotion view model on
    /// every open.
    /// </summary>
    private void ShowDownloadableContentDialog(Model.Interfaces.Content.PromoteDownloadableRecordingMessage a)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.DownloadableContentDialog))
            {
                Log.VM.Warn("Downloadable content dialog already open.");
                return;
            }

            var vm = new PromoteDownloadableRecordingVM(_settingsModel, _downloadableContentModelLazy.Value, _licenseService);
            using (OpenNewDialog(TelnoRenDialogsEnum.DownloadableContentDialog))
                OpenDownloadableRecordingDialog?.Invoke(this, new Interfaces.Dialogs.Content.PromoteDownloadableRecordingEventArgs(vm));
        }
    }

    /// <summary>
    /// Builds a new onboarding view model over the shared guide model on every open.
    /// </summary>
    private void ShowOnboardingGuideDialog(OnboardingGuideMessage a)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.OnboardingGuideDialog))
            {
                Log.VM.Warn("Onboarding guide content dialog already open.");
                return;
            }

            var vm = new OnboardingGuideVM(_onboardingGuideModel);
            using (OpenNewDialog(TelnoRenDialogsEnum.OnboardingGuideDialog))
                OpenOnboardingGuideDialog?.Invoke(this, new Interfaces.Dialogs.Onboarding.OnboardingGuideEventArgs(vm));
        }
    }

    /// <summary>
    /// Uses the same view model type as the consent dialog but registers under PrivacyDialog. The
    /// two checks look at different types, so both dialogs can be open at once.
    /// </summary>
    private void ShowPrivacyDialog(PrivacyDialogMessage a)
    {
        lock (_syncRoot)
        {
            if (HasOpenDialog(TelnoRenDialogsEnum.PrivacyDialog))
            {
                Log.VM.Warn("Privacy dialog already open.");
                return;
            }

            var vm = new DataSharingConsentVM(_settingsModel, _featureFlagsModel.DataSharing);
            using (OpenNewDialog(TelnoRenDialogsEnum.PrivacyDialog))
                OpenPrivacyDialog?.Invoke(this, new OpenPrivacyDialogEventArgs(vm));
        }
    }

    public LessonPreviewDialogVM LessonPreviewDialogVM { get; set; }

    /// <summary>
    /// Counts entries rather than distinct types. For example, two registered ErrorDialog entries
    /// give 2.
    /// </summary>
    public int OpenDialogs => _openDialogsList.Count;

    /// <summary>
    /// Appends even if the type is already present, then reports the new count.
    /// </summary>
    public void RegisterOpenDialog(TelnoRenDialogsEnum dialogType)
    {
        _openDialogsList.Add(dialogType);
        OpenDialogsChanged?.Invoke(_openDialogsList.Count);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so with two ErrorDialog entries,
    /// HasOpenDialog stays true after one call. An absent type leaves the list unchanged, but the
    /// event is still raised.
    /// </summary>
    public void UnregisterOpenDialog(TelnoRenDialogsEnum dialogType)
    {
        _openDialogsList.Remove(dialogType);
        OpenDialogsChanged?.Invoke(_openDialogsList.Count);
    }
}
