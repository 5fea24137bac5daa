/*
 * Backs the home menu with commands that open the settings, help, about and privacy views and one
 * that ends the current work session. Views are opened by raising events or by sending messenger
 * messages, which a view layer handles. Both the settings path and the exit path first ask the
 * work model whether blocking tasks allow the state change, and stop if they do not. The exit path
 * asks the repository whether the active session has takes. Only when it does, it shows an
 * end-session dialog and waits for the answer before ending the session.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis
{
    public class HomeMenuVM : ReactiveObject, IHomeMenuVM
    {
        private DelegateCommand _backToMainMenuCommand;
        private readonly IWorkModel _workModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IDbRepository _repository;
        private bool _isDisposed;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IAnalysisModeVM _analysisModeVM;

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does nothing.
        /// ShowAbout relies on this, since it is invoked without a null check.
        /// </summary>
        public event Action<ISettingsVM> ShowSettings = a => { };
        public event Action<IHelpVM> ShowHelp = a => { };
        public event Action<IHelpVM> ShowAbout = a => { };

        private readonly DisposableGroup _cds = new DisposableGroup();

        /// <summary>
        /// A null for any argument throws ArgumentNullException. settingsVM and helpVM are only
        /// captured by the command lambdas, and activeCaptureModel is only null-checked.
        /// </summary>
        public HomeMenuVM(IWorkModel workModel, IActiveStudentService activeStudentService, ISystemStateModel systemStateModel,
            ISettingsVM settingsVM, IHelpVM helpVM, IActiveCaptureModel activeCaptureModel, IDbRepository repository, IAnalysisModeVM analysisModeVM)
        {
            if (activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));
            if (systemStateModel == null) throw new ArgumentNullException(nameof(systemStateModel));
            if (settingsVM == null) throw new ArgumentNullException(nameof(settingsVM));
            if (helpVM == null) throw new ArgumentNullException(nameof(helpVM));
            if (activeCaptureModel == null) throw new ArgumentNullException(nameof(activeCaptureModel));
            if(analysisModeVM == null) throw new ArgumentNullException(nameof(analysisModeVM));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _analysisModeVM = analysisModeVM;
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _activeStudentService = activeStudentService;
            _systemStateModel = systemStateModel;

            ShowSettingsWindowCommand = new DelegateCommand<OpenSettingsMenuMessage>(async osm =>
            {
                try
                {
                    // A false answer means some task blocks showing settings, so capture is not
                    // stopped and nothing is opened.
                    if (await _workModel.CheckBlockingTasksAsync(StateChangeOperationEnum.SettingsWindowDisplay) == false)
                    {
                        return;
                    }

                    // This uses the constructor argument, which is the same object stored in
                    // _systemStateModel.
                    systemStateModel.StopCapture();

                    // When the command runs with a null parameter, the SoftwarePreferences
                    // category is opened.
                    settingsVM.ChangeSettings(osm != null ? osm.CategoryToOpen : SettingsCategory.SoftwarePreferences);

                    ShowSettings?.Invoke(settingsVM);
                }
                catch (Exception ex)
                {
                    // Any exception from the check, from stopping capture or from a handler lands
                    // here, because the async lambda's task is not observed anywhere else.
                    Log.VM.Error(ex, "Failed to stop capture");
                }
            });

            ShowHelpWindowCommand = new DelegateCommand(() =>
            {
                ShowHelp?.Invoke(helpVM);
            });

            ShowAboutWindowCommand = new DelegateCommand(() =>
            {
                ShowAbout(helpVM);
            });

            // An OpenSettingsMenuMessage sent on the default messenger runs the same checks as the
            // command and opens the message's category.
            Messenger.Default.Register<OpenSettingsMenuMessage>(this, msg => { ShowSettingsWindowCommand.Execute(msg); });
        }

        public ICommand ShowSettingsWindowCommand { get; }

        public ICommand ShowPrivacyCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return _showPrivacyCommand ??
                       (_showPrivacyCommand = new DelegateCommand(() =>
                       {
                           Messenger.Default.Send(new PrivacyDialogMessage());
                       }));
            }
        }

        public ICommand ShowAboutWindowCommand { get; }
        public ICommand ShowHelpWindowCommand { get; }

        public ICommand ExitCommand
        {
            get
            {
                return _backToMainMenuCommand ??
                       (_backToMainMenuCommand = new DelegateCommand(BackToMainMenu));
            }
        }

        private DelegateCommand _showPrivacyCommand;

        /// <summary>
        /// Handlers receive the dialog VM and a callback, and must call the callback with the
        /// user's choice. Until they do, BackToMainMenu stays blocked.
        /// </summary>
        public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;

        /// <summary>
        /// This is async void, so exceptions cannot reach the caller; the catch below logs them
        /// instead.
        /// </summary>
        private async void BackToMainMenu()
        {
            try
            {
                Log.VM.Debug("End session button clicked");

                if (await _workModel.CheckBlockingTasksAsync(StateChangeOperationEnum.HomeMenuDisplay) == false)
                {
                    return;
                }
                
                // With no active session, the repository is not queried and hasTakes is false. A
                // take count of 0 also gives false, and the session then ends without a dialog.
                var hasTakes = _activeStudentService.ActiveSession != null &&
                               await _repository.DoAsync(ctx =>
                                       ctx.GetTakesCountForSession(_activeStudentService.ActiveSession))
                                   .ConfigureAwait(false) > 0;
                
                if (hasTakes)
                {
                    // In live mode, capture is stopped before the dialog is shown.
                    if (_analysisModeVM.Mode == AnalysisModeEnum.Live)
                    {
                        _systemStateModel.StopCapture();
                    }

                    // The event and the flag carry the user's answer from the dialog callback back
                    // into this method.
                    var mre = new System.Threading.ManualResetEvent(false);
                    var wasCancelled = false;
                    ShowEndSessionDialog?.Invoke(new EndSessionDialogVM(_workModel, _activeStudentService, _repository), (result) =>
                    {
                        wasCancelled = result == EndSessionResultEnum.Cancel;
                        mre.Set();
                    });
                    // This blocks the current thread until the callback calls Set.
                    mre.WaitOne();

                    // Any result other than Cancel ends the session.
                    if (wasCancelled == false)
                    {
                        await _workModel.EndWorkSessionAsync(false);
                    }
                }
                else
                {
                    await _workModel.EndWorkSessionAsync(false);
                }
            }
            catch(Exception ex)
            {
                Log.VM.Error(ex, "Failed");
            }
        }

        public void Dispose()
        {
            if(_isDisposed) return;

            try
            {
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
