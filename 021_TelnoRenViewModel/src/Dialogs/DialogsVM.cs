/*
 * Turns requests for dialogs, coming either as messenger messages or as direct calls, into
 * view-layer events that carry a dialog view model or result holder. Each request opens a scope
 * from OpenNewDialog around the event raise. Most kinds first check HasOpenDialog against a list
 * of open kinds, so those can be shown only once at a time. Message and new-version dialogs
 * requested before any view has subscribed are queued and replayed by ShowPendingDialogs. Most
 * paths hold _syncRoot while they check, open the scope and raise the event. Results are read back
 * from the view model or event args once the synchronous raise returns.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Licensing;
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
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.DataSharing;
using TelnoRen.ViewModel.Dialogs.Analysis;
using TelnoRen.ViewModel.Dialogs.Content;
using TelnoRen.ViewModel.Dialogs.DataBoxes;
using TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Content;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding;
using TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;
using TelnoRen.ViewModel.Interfaces.Onboarding;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Licensing;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;
using TelnoRen.ViewModel.Interfaces.Users;
using Log = MotionCatalyst.Logging.Log;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class DialogsVM : IDialogsVM
    {
        #region Member variables

        private readonly IApplicationModel _applicationModel;
        private readonly ISettingsModel _settingsModel;
        private readonly IOnboardingGuideModel _onboardingGuideModel;
        private readonly ILicenseService _licenseService;
        private readonly IAnalysisLiveModel _analysisLiveModel;
        private readonly AnalysisEntriesLiveModel _analysisEntriesLiveModel;
        /// <summary>
        /// Kinds currently open, kept as a list rather than a set, so one kind can appear more than
        /// once. It is private, and only RegisterOpenDialog and UnregisterOpenDialog change it.
        /// </summary>
        private readonly List<TelnoRenDialogsEnum> _openDialogsList = new();
        /// <summary>
        /// Messages that arrived while no view handler was subscribed, replayed in arrival order by
        /// ShowPendingDialogs.
        /// </summary>
        private readonly List<TelnoRenDialogMessage> _pendingDialogs = new();
        /// <summary>
        /// Separate lock for please-wait dialogs. They serialize only among themselves and never
        /// wait on _syncRoot, so one can open while another dialog holds that lock.
        /// </summary>
        private readonly object _pleaseWaitDialogSync = new();

        /// <summary>
        /// Guards the new-version dialog instead of the open-dialog list. It is set only after the
        /// event is actually raised and cleared by the view model's CloseDialog event.
        /// </summary>
        private bool _newVersionDialogHasOpened;
        /// <summary>
        /// Shared lock for most dialog paths, covering the already-open check, the scope and the
        /// event raise as one step.
        /// </summary>
        private readonly object _syncRoot;
        private readonly ILicensedProductModel _productModel;
        private readonly UnitValueVMFactory _unitValueVMFactory;
        private readonly ISensorPlateVersionModel _sensorPlateVersionModel;
        private readonly ISensorPlateLayoutSettingsModel _sensorPlateLayoutSettingsModel;
        private readonly IChooseNewStudentOrGroupVM _chooseNewStudentOrGroupVM;
        private readonly ICreateOrEditStudentVM _createOrEditStudentVM;
        private readonly ICreateOrEditGroupVM _createOrEditGroupVM;
        private readonly ISelectStudentOrGroupDialogVM _selectStudentOrGroupVM;
        private readonly IImportVideoVM _importVideoVM;
        private readonly IFeatureFlagsModel _featureFlagsModel;
        private readonly IUnitOfWork _repository;
        private readonly ISchedulers _schedulers;
        private readonly ITsvDataExporter _tsvDataExporter;
        private readonly IPleaseWaitModel _pleaseWaitModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IUserWeightModel _userWeightModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly AnalysisLiveSourceFromDeviceFactory _analysisLiveSourceFactory;
        private readonly ITakeStatsModel _takeStatsModel;
        private readonly IDownloadableRecordingModel _downloadableContentModel;

        /// <summary>
        /// Raised with the new open-dialog count after every register and unregister.
        /// </summary>
        public event Action<int> OpenDialogsChanged;
        public event Action<INewVersionAvailableDialogVM> OpenNewVersionAvailableDialog;
        public event Action<ILicenseDialogVM> OpenLicenseDialog;
        public event EventHandler<OpenLightingControlConfigurationDialogEventArgs> OpenLightingControlConfigurationDialog;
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
        public event EventHandler<OpenSelectStudentImportRecordingsDialogEventArgs> OpenSelectStudentImportRecordingsDialog;
        public event EventHandler<OpenKeyMetricsMissingDialogEventArgs> OpenKeyMetricsMissingDialog;
        public event EventHandler<OpenExportDataDialogEventArgs> OpenExportDataDialog;
        public event EventHandler<OpenBodyweightDialogEventArgs> OpenBodyweightDialog;
        public event EventHandler<OpenDataSharingConsentDialogEventArgs> OpenDataSharingConsentDialog;
        public event EventHandler<PromoteDownloadableRecordingEventArgs> OpenDownloadableRecordingDialog;
        public event EventHandler<OnboardingGuideEventArgs> OpenOnboardingGuideDialog;
        public event EventHandler<OpenPrivacyDialogEventArgs> OpenPrivacyDialog;
        public event EventHandler<OpenMessageDialogEventArgs> OpenMessageDialog;
        public event EventHandler<OpenQuestionDialogEventArgs> OpenQuestionDialog;

        #endregion

        #region Constructors

        public DialogsVM(
            IApplicationModel applicationModel,
            ISettingsModel settingsModel,
            ILicenseService licenseService,
            IAnalysisLiveModel analysisLiveModel,
            AnalysisEntriesLiveModel analysisEntriesLiveModel,
            ILicensedProductModel productModel,
            UnitValueVMFactory unitValueVMFactory,
            ISensorPlateVersionModel sensorPlateVersionModel,
            ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
            ISchedulers schedulers,
            AnalysisLiveSourceFromDeviceFactory analysisLiveSourceFactory,
            IChooseNewStudentOrGroupVM chooseNewStudentOrGroupVM,
            ICreateOrEditStudentVM createOrEditStudentVM,
            ICreateOrEditGroupVM createOrEditGroupVM,
            ISelectStudentOrGroupDialogVM selectStudentOrGroupVM,
            IImportVideoVM importVideoVM,
            IFeatureFlagsModel featureFlagsModel,
            IUnitOfWork repository,
            ITsvDataExporter tsvDataExporter,
            IPleaseWaitModel pleaseWaitModel,
            IActiveStudentService activeStudentService,
            IUserWeightModel userWeightModel,
            ISystemStateModel systemStateModel,
            ITakeStatsModel takeStatsModel,
            IDownloadableRecordingModel downloadableContentModel,
            IOnboardingGuideModel onboardingGuideModel
            )
        {
            // Sixteen of the twenty-six dependencies are checked here; the rest are stored as
            // passed.
            ArgumentNullException.ThrowIfNull(analysisLiveModel);
            ArgumentNullException.ThrowIfNull(unitValueVMFactory);
            ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
            ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
            ArgumentNullException.ThrowIfNull(schedulers);
            ArgumentNullException.ThrowIfNull(analysisLiveSourceFactory);
            ArgumentNullException.ThrowIfNull(featureFlagsModel);
            ArgumentNullException.ThrowIfNull(repository);
            ArgumentNullException.ThrowIfNull(tsvDataExporter);
            ArgumentNullException.ThrowIfNull(pleaseWaitModel);
            ArgumentNullException.ThrowIfNull(activeStudentService);
            ArgumentNullException.ThrowIfNull(userWeightModel);
            ArgumentNullException.ThrowIfNull(systemStateModel);
            ArgumentNullException.ThrowIfNull(takeStatsModel);
            ArgumentNullException.ThrowIfNull(downloadableContentModel);
            ArgumentNullException.ThrowIfNull(onboardingGuideModel);

            Log.VM.Debug("Creating DialogsVM and hooking up events to system.");

            _applicationModel = applicationModel;
            _settingsModel = settingsModel;
            _licenseService = licenseService;
            _analysisLiveModel = analysisLiveModel;
            _analysisEntriesLiveModel = analysisEntriesLiveModel;
            _productModel = productModel;
            _unitValueVMFactory = unitValueVMFactory;
            _sensorPlateVersionModel = sensorPlateVersionModel;
            _sensorPlateLayoutSettingsModel = sensorPlateLayoutSettingsModel;
            _schedulers = schedulers;
            _analysisLiveSourceFactory = analysisLiveSourceFactory;
            _chooseNewStudentOrGroupVM = chooseNewStudentOrGroupVM;
            _createOrEditStudentVM = createOrEditStudentVM;
            _createOrEditGroupVM = createOrEditGroupVM;
            _selectStudentOrGroupVM = selectStudentOrGroupVM;
            _importVideoVM = importVideoVM;
            _featureFlagsModel = featureFlagsModel;
            _repository = repository;
            _tsvDataExporter = tsvDataExporter;
            _pleaseWaitModel = pleaseWaitModel;
            _activeStudentService = activeStudentService;
            _userWeightModel = userWeightModel;
            _systemStateModel = systemStateModel;
            _takeStatsModel = takeStatsModel;
            _downloadableContentModel = downloadableContentModel;
            _onboardingGuideModel = onboardingGuideModel;
            _syncRoot = new object();

            // Registration comes after every field is assigned, so a message delivered as soon as
            // a handler is registered finds the dependencies in place.
            Messenger.Default.Register<ShowPleaseWaitDialogMessage>(this, ShowDialogPleaseWaitReceived);
            Messenger.Default.Register<TelnoRenDialogMessage>(this, ShowDialogMessageReceived);
            Messenger.Default.Register<TelnoRenQuestionDialogMessage>(this, ShowQuestionDialog);
            Messenger.Default.Register<ChooseNewStudentOrGroupMessage>(this, ShowChooseNewStudentOrGroupDialog);
            Messenger.Default.Register<CreateOrEditStudentMessage>(this, ShowCreateOrEditStudentDialog);
            Messenger.Default.Register<CreateOrEditGroupMessage>(this, ShowCreateOrEditGroupDialog);
            Messenger.Default.Register<SelectStudentOrGroupMessage>(this, ShowSelectStudentOrGroupDialog);
            Messenger.Default.Register<SelectRecordingsToImportMessage>(this, ShowSelectRecordingsToImportDialog);
            Messenger.Default.Register<ProcessImportRecordingsMessage>(this, ShowProcessImportRecordingsDialog);
            Messenger.Default.Register<SelectStudentImportRecordingsMessage>(this, ShowSelectStudentImportRecordingsDialog);
            Messenger.Default.Register<KeyMetricsMissingDialogMessage>(this, ShowKeyMetricsMissingDialog);
            Messenger.Default.Register<ShowExportDataDialogMessage>(this, ShowExportDataDialog);
            Messenger.Default.Register<ShowBodyweightDialogMessage>(this, ShowBodyweightDialog);
            Messenger.Default.Register<DataSharingConsentDialogMessage>(this, ShowDataSharingConsentDialog);
            Messenger.Default.Register<PromoteDownloadableRecordingMessage>(this, ShowDownloadableContentDialog);
            Messenger.Default.Register<OnboardingGuideMessage>(this, ShowOnboardingGuideDialog);
            Messenger.Default.Register<PrivacyDialogMessage>(this, ShowPrivacyDialog);
        }

        #endregion

        #region Message handlers

        /// <summary>
        /// Handles a please-wait request without blocking the sender. The work is pushed to a pool
        /// thread and the returned task is not awaited here.
        /// </summary>
        private void ShowDialogPleaseWaitReceived(ShowPleaseWaitDialogMessage message)
        {
            _ = Task.Run(() => {
                // Only one please-wait dialog is raised at a time. A second request waits on this
                // lock until the first handler returns.
                lock (_pleaseWaitDialogSync) {
                    // The scope stays open for as long as the handler runs, because the raise sits
                    // inside the using block.
                    using (OpenNewDialog(TelnoRenDialogsEnum.PleaseWait)) {
                        if (OpenPleaseWaitDialog is not null) {
                            // The message itself and its OnCancel callback are handed to the view
                            // model, so cancelling the dialog reaches back to whoever sent the
                            // request.
                            var vm = new PleaseWaitDialogVM(message,
                                true,
                                true,
                                message.OnCancel
                                );
                            Log.VM.Debug("Raising dialog event.");
                            OpenPleaseWaitDialog(this,
                                new OpenPleaseWaitDialogEventArgs((IPleaseWaitDialogVM)vm));
                        }
                    }
                }
            }).ForgetAsync();
        }

        /// <summary>
        /// Dispatches a generic dialog message by its kind. Only the new-version, license and three
        /// message-box kinds are handled; any other kind is dropped silently.
        /// </summary>
        private void ShowDialogMessageReceived(TelnoRenDialogMessage telnoRenDialogMessage)
        {
            var dialogType = telnoRenDialogMessage.DialogType;
            
            switch (dialogType) {
                case TelnoRenDialogsEnum.NewVersionAvailable:
                    ShowNewVersionAvailableDialog(telnoRenDialogMessage);
                    break;
                case TelnoRenDialogsEnum.License:
                    ShowLicenseDialog();
                    break;
                case TelnoRenDialogsEnum.WarningMessage:
                case TelnoRenDialogsEnum.InfoMessage:
                case TelnoRenDialogsEnum.ErrorMessage:
                    ShowMessageDialog(telnoRenDialogMessage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True while at least one message is still queued for replay, that is, until
        /// ShowPendingDialogs has finished and cleared the queue.
        /// </summary>
        public bool HasPendingDialogs => _pendingDialogs.Count > 0;

        /// <summary>
        /// Linear search of the open list. It is true while at least one entry of that kind
        /// remains, even if the kind was registered more than once.
        /// </summary>
        public bool HasOpenDialog(TelnoRenDialogsEnum dialogType)
        {
            return _openDialogsList.Contains(dialogType);
        }

        /// <summary>
        /// Returns a DialogHelper for the kind and this instance. Every caller here disposes it
        /// with using, so the scope ends when the event raise returns.
        /// </summary>
        public IDisposable OpenNewDialog(TelnoRenDialogsEnum dialogType)
        {
            return new DialogHelper(dialogType, this);
        }

        /// <summary>
        /// The views name the dialog by the interfaces' kind (TelnoRen.ViewModel.Interfaces); each
        /// kind has a member of the same name in the dialog kinds tracked here.
        /// </summary>
        IDisposable IDialogsVM.OpenNewDialog(TelnoRen.ViewModel.Interfaces.TelnoRenDialogsEnum dialogType)
        {
            // The conversion goes by name, not by number. For example, a License value from the
            // interfaces' enum is turned into the domain License value. Enum.Parse throws
            // ArgumentException if the text matches no domain member.
            return OpenNewDialog(Enum.Parse<TelnoRenDialogsEnum>(dialogType.ToString()));
        }

        /// <summary>
        /// Public entry for warning, info and error boxes. If no view handler is attached, the
        /// message is queued instead of shown, yet the scope is still opened and closed around that
        /// queuing.
        /// </summary>
        public void ShowMessageDialog(TelnoRenDialogMessage msg)
        {
            lock (_syncRoot) {                
                using (OpenNewDialog(msg.DialogType)) {
                    if (OpenMessageDialog is not null) {
                        // A new view model is built for each message, holding only its title and
                        // friendly description.
                        var vm = new MessageDialogVM(msg.Title, msg.FriendlyDescription);

                        var dialogType = GetMessageDialogType(msg);

                        OpenMessageDialog(this,
                            new OpenMessageDialogEventArgs(vm, dialogType)
                        );
                    } else {
                        // Save for later
                        _pendingDialogs.Add(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the three message-box kinds to the view's box type. Because ShowMessageDialog is
        /// public and can receive any kind, every other kind maps to Undefined.
        /// </summary>
        private static MessageDialogType GetMessageDialogType(TelnoRenDialogMessage msg)
        {
            return msg.DialogType switch
            {
                TelnoRenDialogsEnum.WarningMessage => MessageDialogType.Warning,
                TelnoRenDialogsEnum.InfoMessage => MessageDialogType.Info,
                TelnoRenDialogsEnum.ErrorMessage => MessageDialogType.Error,
                _ => MessageDialogType.Undefined
            };
        }

        /// <summary>
        /// Raises a question dialog and writes the chosen answer back onto the message. A sender
        /// that waits for Send to return can then read Result, and the NotificationMessage
        /// callback, if one is given, gets the same value.
        /// </summary>
        private void ShowQuestionDialog(TelnoRenQuestionDialogMessage telnoRenDialogMessage)
        {
            lock (_syncRoot) {
                using (OpenNewDialog(TelnoRenDialogsEnum.Question)) {
                    var vm = new QuestionVM(
                        telnoRenDialogMessage.Title,
                        telnoRenDialogMessage.FriendlyDescription,
                        telnoRenDialogMessage.Buttons,
                        telnoRenDialogMessage.ButtonTexts,
                        telnoRenDialogMessage.ShowAsWarning);
                    // There is no handler check here. If nothing is subscribed, Result below is
                    // whatever QuestionVM holds by default, and the callback still runs with it.
                    OpenQuestionDialog?.Invoke(this, new OpenQuestionDialogEventArgs(vm));

                    // This line runs right after the raise. The answer is only meaningful if the
                    // handler shows the dialog and returns after the user has chosen.
                    telnoRenDialogMessage.Result = vm.Result;
                    telnoRenDialogMessage.NotificationMessage?.Execute(vm.Result);
                }
            }
        }        
        
        /// <summary>
        /// Shows the new-version dialog only when the license service holds a remote check
        /// response; otherwise the call does nothing. This path uses no lock and no open-dialog
        /// scope.
        /// </summary>
        public void ShowNewVersionAvailableDialog(TelnoRenDialogMessage telnoRenDialogMessage)
        {
            var latestRelease = _licenseService.RemoteCheckResponse;
            if (latestRelease is null) return;

            if (_newVersionDialogHasOpened) {
                Log.VM.Warn("not showing dialog since already visible");
                return;
            } else {
                // A new view model is built even when the dialog will be queued. Each call
                // subscribes its own CloseDialog handler.
                var vm = new NewVersionAvailableDialogVM(latestRelease, _applicationModel);
                vm.CloseDialog += Vm_CloseDialog;

                if (OpenNewVersionAvailableDialog is not null) {
                    OpenNewVersionAvailableDialog(vm);
                    // The flag is set after the raise returns. It stays true until that view
                    // model's CloseDialog fires, blocking any later request.
                    _newVersionDialogHasOpened = true;
                } else {
                    // Save for later
                    _pendingDialogs.Add(telnoRenDialogMessage);
                }
            }
        }

        /// <summary>
        /// Clears the flag so the next new-version request can show the dialog again.
        /// </summary>
        private void Vm_CloseDialog()
        {
            _newVersionDialogHasOpened = false;
        }

        /// <summary>
        /// Replays queued messages through the same dispatch used for new messages, then empties
        /// the queue. Call it only once the view has subscribed. A replayed message that still
        /// finds no handler is added back to the list being enumerated, which makes the foreach
        /// throw. The catch then logs it and the list is kept uncleared.
        /// </summary>
        public void ShowPendingDialogs()
        {
            try{
                foreach (var item in _pendingDialogs)  {
                    ShowDialogMessageReceived(item);
                }

                _pendingDialogs.Clear();
            } catch (Exception err) {
                Log.VM.Error(err);
            }
        }

        public void ShowLicenseDialog()
        {
            // Marshals onto the main UI thread, then does the check, scope and raise under
            // _syncRoot.
            ThreadingDiscipline.Instance.MainUiThreadInvoke(() => {
                lock (_syncRoot) {
                    if (HasOpenDialog(TelnoRenDialogsEnum.License)) {
                        Log.VM.Warn("not showing dialog since already visible");
                        return;
                    }

                    using (OpenNewDialog(TelnoRenDialogsEnum.License)) {
                        // The view model is disposed as soon as the raise returns, so the handler
                        // must be done with it before returning.
                        using (var vm = new LicenseDialogVM(_licenseService, _productModel, _applicationModel)) {
                            OpenLicenseDialog?.Invoke(vm);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The already-open check is made under _syncRoot, but the lock is released before the
        /// scope opens and the event is raised.
        /// </summary>
        public void ShowSensorPlateConfigurationDialog(ISensorPlateDeviceVM sensorPlateDeviceVM)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.SensorPlateConfiguration)) {
                    Log.VM.Warn("Already open.");
                    return;
                }
            }

            // The scope is created before the view model. Because the scope's using is nested
            // inside the view model's, the scope ends first and the view model is disposed after
            // it.
            var openNewDialog = OpenNewDialog(TelnoRenDialogsEnum.SensorPlateConfiguration);
            using (var vm = new SensorPlateConfigurationDialogVM(sensorPlateDeviceVM,
                _analysisLiveModel,
                _analysisEntriesLiveModel,
                _settingsModel.Gui,
                _unitValueVMFactory,
                _sensorPlateVersionModel,
                _sensorPlateLayoutSettingsModel,
                _analysisLiveSourceFactory,
                _schedulers)) {
                using (openNewDialog) {
                    OpenSensorPlateConfigurationDialog?.Invoke(this, new OpenSensorPlateConfigurationDialogEventArgs(vm));
                }
            }
        }

        /// <summary>
        /// Returns the result holder that the handler fills in during the raise, or null when no
        /// handler is subscribed. File dialogs are not checked against the open list.
        /// </summary>
        public FileBrowserResult ShowBrowseFileDialog()
        {
            lock (_syncRoot) {                
                using (OpenNewDialog(TelnoRenDialogsEnum.FileUiDialog)) {
                    if (OpenFileBrowserDialog is not null) {
                        var result = new FileBrowserResult();
                        OpenFileBrowserDialog(this, new OpenFileBrowserDialogEventArgs(result));
                        return result;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same as ShowBrowseFileDialog, but passes the default file name, extension and help text
        /// to the view. Each of these defaults to an empty string.
        /// </summary>
        public FileBrowserResult ShowNewFileDialog(string defaultFileName = "", string defaultExtension = "", string helpText = "")
        {
            lock (_syncRoot) {                
                using (OpenNewDialog(TelnoRenDialogsEnum.FileUiDialog)) {
                    if (OpenNewFileBrowserDialog is not null) {
                        var result = new FileBrowserResult();
                        OpenNewFileBrowserDialog(this, new OpenNewFileBrowserDialogEventArgs(result, defaultFileName, defaultExtension, helpText));
                        return result;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Runs the raise on a pool thread under _syncRoot, so the handler is called off the
        /// caller's thread. The result comes from the event args after the handler returns.
        /// </summary>
        public Task<BrowseDirectoryResult> ShowBrowseDirectoryDialogAsync()
        {
            return Task.Run(() => {
                lock (_syncRoot) {
                    using (OpenNewDialog(TelnoRenDialogsEnum.BrowseDirectoryDialog)) {
                        if (OpenBrowseDirectoryDialog is not null) {
                            var e = new OpenBrowseDirectoryDialogEventArgs();

                            OpenBrowseDirectoryDialog(this, e);
                            return e.Result;
                        } else {
                            // With no subscriber the task faults instead of returning null, so
                            // awaiting it throws InvalidOperationException.
                            throw new InvalidOperationException("No GUI event handler to show dialog.");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the view model's result after a synchronous raise. With no handler it returns
        /// Cancel, so callers treat a missing view as a cancelled choice.
        /// </summary>
        public MessageBoxResult ShowUserChoiceDialog(string header, string text, MessageBoxButton buttons)
        {
            lock (_syncRoot) {                
                using (OpenNewDialog(TelnoRenDialogsEnum.UserChoice))  {
                    if (OpenUserChoiceDialog is not null) {
                        var vm = new UserChoiceVM(header, text, buttons);
                        OpenUserChoiceDialog(this, new OpenUserChoiceDialogEventArgs(vm));
                        return vm.Result;
                    } else {
                        return MessageBoxResult.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// The view model is supplied by the caller and is neither built nor disposed here; only
        /// one lighting configuration dialog can be tracked as open at a time.
        /// </summary>
        public void ShowLightingControlConfigurationDialog(ILightingConfigureDialogVM vm)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.LightingControlConfiguration)) {
                    Log.VM.Warn("Already open.");
                    return;
                }

                using (OpenNewDialog(TelnoRenDialogsEnum.LightingControlConfiguration)) {
                    OpenLightingControlConfigurationDialog?.Invoke(this, new OpenLightingControlConfigurationDialogEventArgs(vm));
                }
            }
        }

        /// <summary>
        /// Raises the injected view model, which is shared by every opening of this dialog, so
        /// whatever state it holds carries over from one showing to the next. The message's
        /// contents are not used.
        /// </summary>
        private void ShowChooseNewStudentOrGroupDialog(ChooseNewStudentOrGroupMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.ChooseNewStudentOrGroup)) {
                    Log.VM.Warn("Choose new student or group dialog already open.");
                    return;
                }
                
                using (OpenNewDialog(TelnoRenDialogsEnum.ChooseNewStudentOrGroup)) {
                    OpenChooseNewStudentOrGroupDialog?.Invoke(this,
                        new OpenChooseNewStudentOrGroupDialogEventArgs(_chooseNewStudentOrGroupVM));
                }
            }
        }

        /// <summary>
        /// Like the choose dialog, it hands out the single injected view model each time and
        /// ignores the message's contents.
        /// </summary>
        private void ShowCreateOrEditStudentDialog(CreateOrEditStudentMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.CreateOrEditStudent)) {
                    Log.VM.Warn("Create or edit student dialog already open.");
                    return;
                }
                
                using (OpenNewDialog(TelnoRenDialogsEnum.CreateOrEditStudent)) {
                    OpenCreateOrEditStudentDialog?.Invoke(this,
                        new OpenCreateOrEditStudentDialogEventArgs(_createOrEditStudentVM));
                }
            }
        }

        /// <summary>
        /// Reuses the injected group view model and ignores the message's contents.
        /// </summary>
        private void ShowCreateOrEditGroupDialog(CreateOrEditGroupMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.CreateOrEditGroup)) {
                    Log.VM.Warn("Create or edit group dialog already open.");
                    return;
                }

                using (OpenNewDialog(TelnoRenDialogsEnum.CreateOrEditGroup)) {
                    OpenCreateOrEditGroupDialog?.Invoke(this,
                        new OpenCreateOrEditGroupDialogEventArgs(_createOrEditGroupVM));
                }
            }
        }

        /// <summary>
        /// The selection view model is shared, so both toolbar flags are reset on every opening.
        /// Without this, flags left by an earlier opening would carry over: the import toolbar is
        /// always hidden, and the next-view toolbar follows the message.
        /// </summary>
        private void ShowSelectStudentOrGroupDialog(SelectStudentOrGroupMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.SelectStudentOrGroup)) {
                    Log.VM.Warn("Select student or group dialog already open.");
                    return;
                }

                _selectStudentOrGroupVM.SelectedStudentOrGroup.ShowImportToolbar = false;
                _selectStudentOrGroupVM.SelectedStudentOrGroup.ShowNextViewToolbar = message.ShowNextViewToolbar;

                using (OpenNewDialog(TelnoRenDialogsEnum.SelectStudentOrGroup)) {
                    OpenSelectStudentOrGroupDialog?.Invoke(this,
                        new OpenSelectStudentOrGroupDialogEventArgs(_selectStudentOrGroupVM));
                }
            }
        }

        /// <summary>
        /// Passes only the message's title, multi-select flag and AfterSelectFiles callback through
        /// the event args; the view then drives file selection and invokes that callback.
        /// </summary>
        private void ShowSelectRecordingsToImportDialog(SelectRecordingsToImportMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.SelectRecordingsToImport)) {
                    Log.VM.Warn("Import recordings/takes dialog already open.");
                    return;
                }
                
                using (OpenNewDialog(TelnoRenDialogsEnum.SelectRecordingsToImport)) {
                    OpenSelectRecordingsToImportDialog?.Invoke(this,
                        new OpenSelectRecordingsToImportDialogEventArgs { Title = message.Title, AllowMultiple = message.AllowMultiple, AfterSelectFiles = message.AfterSelectFiles });
                }
            }
        }

        /// <summary>
        /// Wraps the message's worker in a new import please-wait view model for each opening, so
        /// the dialog reflects that worker's progress.
        /// </summary>
        private void ShowProcessImportRecordingsDialog(ProcessImportRecordingsMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.ProcessImportRecordings)) {
                    Log.VM.Warn("Process import recordings/takes dialog already open.");
                    return;
                }

                using (OpenNewDialog(TelnoRenDialogsEnum.ProcessImportRecordings)) {
                    OpenProcessImportRecordingsDialog?.Invoke(this,
                        new OpenProcessImportRecordingsDialogEventArgs(new ImportPleaseWaitVM(message.Worker, _schedulers)));
                }
            }
        }

        /// <summary>
        /// Pairs the shared import view model with the message's StudentSelectedAction, so the
        /// action the sender supplied receives the chosen student.
        /// </summary>
        private void ShowSelectStudentImportRecordingsDialog(SelectStudentImportRecordingsMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.SelectStudentImportRecordings)) {
                    Log.VM.Warn("Select student for import recordings/takes dialog already open.");
                    return;
                }

                using (OpenNewDialog(TelnoRenDialogsEnum.SelectStudentImportRecordings)) {
                    OpenSelectStudentImportRecordingsDialog?.Invoke(this,
                        new OpenSelectStudentImportRecordingsDialogEventArgs(_importVideoVM, message.StudentSelectedAction));
                }
            }
        }

        /// <summary>
        /// A new view model is built for each opening and carries only the analysis result code
        /// from the message.
        /// </summary>
        private void ShowKeyMetricsMissingDialog(KeyMetricsMissingDialogMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.KeyMetricsMissing)) {
                    Log.VM.Warn("Key metrics missing dialog already open.");
                    return;
                }

                var vm = new KeyMetricsMissingVM {AnalysisResultCode = message.AnalysisResultCode };
                
                using (OpenNewDialog(TelnoRenDialogsEnum.KeyMetricsMissing)) {
                    OpenKeyMetricsMissingDialog?.Invoke(this,
                        new OpenKeyMetricsMissingDialogEventArgs(vm));
                }
            }
        }

        /// <summary>
        /// The view model is built before the scope opens, scoped to the takes id in the message
        /// and given the exporter, repository and settings it needs to write the data.
        /// </summary>
        private void ShowExportDataDialog(ShowExportDataDialogMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.ExportData)) {
                    Log.VM.Warn("Export data dialog already open.");
                    return;
                }

                var vm = new ExportDataDialogVM(
                    message.TakesId,
                    _featureFlagsModel,
                    _pleaseWaitModel,
                    _repository,
                    _settingsModel,
                    _tsvDataExporter,
                    _takeStatsModel
                );
                
                using (OpenNewDialog(TelnoRenDialogsEnum.ExportData)) {
                    OpenExportDataDialog?.Invoke(this,
                        new OpenExportDataDialogEventArgs(vm));
                }
            }
        }

        /// <summary>
        /// With no live force stream available, the request is dropped without a dialog or a log
        /// entry.
        /// </summary>
        private void ShowBodyweightDialog(ShowBodyweightDialogMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.Bodyweight)) {
                    Log.VM.Warn("Body Weight dialog already open.");
                    return;
                }

                if (_analysisLiveModel.ForceDataObs is null) return;
                
                // A fresh weight analysis is built over the live force stream for each opening; it
                // is passed to the dialog's view model and not disposed here.
                var bodyweightAnalysis = new AggregatingPersonWeightAnalysis(_analysisLiveModel.ForceDataObs, _schedulers,
                    _userWeightModel);

                var vm = new BodyweightDialogVM(_activeStudentService, _userWeightModel, _systemStateModel,
                    bodyweightAnalysis, _schedulers);

                using (OpenNewDialog(TelnoRenDialogsEnum.Bodyweight)) {
                    OpenBodyweightDialog?.Invoke(this,
                        new OpenBodyweightDialogEventArgs(vm));
                }
            }
        }
        
        /// <summary>
        /// Builds a new consent view model from the settings and the data-sharing feature flag on
        /// each opening.
        /// </summary>
        private void ShowDataSharingConsentDialog(DataSharingConsentDialogMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.DataSharingConsentDialog)) {
                    Log.VM.Warn("Data sharing consent dialog already open.");
                    return;
                }

                // It uses the same view model type as the privacy dialog but is tracked under its
                // own kind, so the two can be open at the same time.
                var vm = new DataSharingConsentVM(_settingsModel,_featureFlagsModel.DataSharing);
                
                using (OpenNewDialog(TelnoRenDialogsEnum.DataSharingConsentDialog)) {
                    OpenDataSharingConsentDialog?.Invoke(this,
                        new OpenDataSharingConsentDialogEventArgs(vm));
                }
            }
        }

        /// <summary>
        /// A new view model is built on each opening from the settings, the downloadable recording
        /// model and the license service.
        /// </summary>
        private void ShowDownloadableContentDialog(PromoteDownloadableRecordingMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.DownloadableContentDialog)) {
                    Log.VM.Warn("Downloadable content dialog already open.");
                    return;
                }

                var vm = new PromoteDownloadableRecordingVM(_settingsModel, _downloadableContentModel, _licenseService);
                
                using (OpenNewDialog(TelnoRenDialogsEnum.DownloadableContentDialog)) {
                    OpenDownloadableRecordingDialog?.Invoke(this,
                        new PromoteDownloadableRecordingEventArgs(vm));
                }
            }
        }
        
        /// <summary>
        /// A new guide view model is built on each opening over the shared onboarding guide model.
        /// </summary>
        private void ShowOnboardingGuideDialog(OnboardingGuideMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.OnboardingGuide)) {
                    Log.VM.Warn("Onboarding guide content dialog already open.");
                    return;
                }

                var vm = new OnboardingGuideVM(_onboardingGuideModel);
                
                using (OpenNewDialog(TelnoRenDialogsEnum.OnboardingGuide)) {
                    OpenOnboardingGuideDialog?.Invoke(this,
                        new OnboardingGuideEventArgs(vm));
                }
            }
        }
        
        /// <summary>
        /// It is tracked as PrivacyDialog but shows the same consent view model type as
        /// ShowDataSharingConsentDialog, built the same way.
        /// </summary>
        private void ShowPrivacyDialog(PrivacyDialogMessage message)
        {
            lock (_syncRoot) {
                if (HasOpenDialog(TelnoRenDialogsEnum.PrivacyDialog)) {
                    Log.VM.Warn("Privacy dialog already open.");
                    return;
                }

                var vm = new DataSharingConsentVM(_settingsModel, _featureFlagsModel.DataSharing);

                using (OpenNewDialog(TelnoRenDialogsEnum.PrivacyDialog)) {
                    OpenPrivacyDialog?.Invoke(this,
                        new OpenPrivacyDialogEventArgs(vm));
                }
            }
        }
        #endregion


        /// <summary>
        /// A settable slot for a lesson preview view model. Nothing in this class reads or writes
        /// it.
        /// </summary>
        public LessonPreviewDialogVM LessonPreviewDialogVM { get; set; }
        /// <summary>
        /// Counts entries rather than distinct kinds, so a kind registered twice counts twice.
        /// </summary>
        public int OpenDialogs => _openDialogsList.Count;

        /// <summary>
        /// Appends the kind and reports the new count. It takes no lock and allows duplicates:
        /// registering Question twice gives a count of 2.
        /// </summary>
        public void RegisterOpenDialog(TelnoRenDialogsEnum dialogType)
        {
            _openDialogsList.Add(dialogType);
            OpenDialogsChanged?.Invoke(_openDialogsList.Count);
        }

        /// <summary>
        /// Removes only the first matching entry and reports the new count. After two Question
        /// registrations and one unregister, the count is 1 and HasOpenDialog(Question) is still
        /// true. Unregistering a kind that is not in the list leaves it unchanged but still raises
        /// the event.
        /// </summary>
        public void UnregisterOpenDialog(TelnoRenDialogsEnum dialogType)
        {
            _openDialogsList.Remove(dialogType);
            OpenDialogsChanged?.Invoke(_openDialogsList.Count);
        } 
    }
}
