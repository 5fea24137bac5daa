/*
 * Backs the home menu: commands for settings, help, about and privacy, plus ending the session.
 * The settings command checks blocking tasks, stops capture, selects a category and raises
 * ShowSettings; an OpenSettingsMenuMessage sent through the default messenger triggers the same
 * command. ExitCommand runs BackToMainMenu, which counts takes in the active session and, when
 * there are any, raises ShowEndSessionDialog and waits for the view's callback before ending the
 * work session. Views display the windows by subscribing to these events.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Filtering;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Analysis
{
    public class HomeMenuVM : ReactiveObject, IHomeMenuVM
    {
        #region Events

        /// <summary>
        /// Default no-op handlers keep these events non-null when no view has subscribed.
        /// </summary>
        public event Action<ISettingsVM> ShowSettings = (a) => { };
        public event Action<IHelpVM> ShowHelp = (a) => { };
        public event Action<IHelpVM> ShowAbout = (a) => { };
        /// <summary>
        /// The second argument is the callback the view must invoke with the user's choice;
        /// BackToMainMenu blocks until it is called.
        /// </summary>
        public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;

        #endregion

        #region Fields

        private ReactiveCommand<Unit, Unit> _backToMainMenuCommand;
        private readonly IWorkModel _workModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IUnitOfWork _unitOfWork;
        private bool _isDisposed;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IAnalysisModeVM _analysisModeVM;
        private ReactiveCommand<Unit, Unit> _showPrivacyCommand;
        private readonly DisposableGroup _cds = new();

        #endregion

        #region Construction, Initialization and Destruction

        public HomeMenuVM(
            IWorkModel workModel,
            IActiveStudentService activeStudentService,
            ISystemStateModel systemStateModel,
            ISettingsVM settingsVM,
            IHelpVM helpVM,
            IActiveCaptureModel activeCaptureModel,
            IUnitOfWork unitOfWork,
            IAnalysisModeVM analysisModeVM)
        {
            // workModel and unitOfWork are checked below, where they are assigned.
            ArgumentNullException.ThrowIfNull(activeStudentService);
            ArgumentNullException.ThrowIfNull(systemStateModel);
            ArgumentNullException.ThrowIfNull(settingsVM);
            ArgumentNullException.ThrowIfNull(helpVM);
            ArgumentNullException.ThrowIfNull(activeCaptureModel);
            ArgumentNullException.ThrowIfNull(analysisModeVM);

            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _analysisModeVM = analysisModeVM;
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _activeStudentService = activeStudentService;
            _systemStateModel = systemStateModel;

            ShowSettingsWindowCommand = ReactiveCommand.CreateFromTask<OpenSettingsMenuMessage>(async osm =>
            {
                try
                {
                    // If the blocking-task check returns false, settings are not opened and
                    // capture keeps running.
                    if (!await workModel.CheckBlockingTasksAsync(StateChangeOperationEnum.All))
                        return;

                    systemStateModel.StopCapture();

                    // A null message (the command run without a parameter) or a null category
                    // opens the MotionCapture category.
                    settingsVM.ChangeSettings(osm?.CategoryToOpen ?? SettingsCategory.MotionCapture);

                    ShowSettings?.Invoke(settingsVM);
                }
                catch (Exception e)
                {
                    // Any exception from the check, StopCapture, ChangeSettings or the event
                    // handler lands here, is logged under this message and swallowed.
                    Log.VM.Error(e, "Failed to stop capture");
                }
            });
            ShowHelpWindowCommand = ReactiveCommand.Create(() =>
                                                           {
                                                               ShowHelp?.Invoke(helpVM);
                                                           });
            ShowAboutWindowCommand = ReactiveCommand.Create(() =>
                                                            {
                                                                ShowAbout?.Invoke(helpVM);
                                                            });

            // This is for the prompt to enable settings if doing an analysis when settings are needed.
            Messenger.Default.Register<OpenSettingsMenuMessage>(this,
                                                                msg =>
                                                                {
                                                                    // Routing messages through the command gives them
                                                                    // the same blocking-task check and capture stop as a
                                                                    // button press.
                                                                    ShowSettingsWindowCommand.Execute(msg);
                                                                });
        }

        #endregion

        #region IHomeMenuVM Implementation

        public ICommand ShowSettingsWindowCommand { get; }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand ShowPrivacyCommand => _showPrivacyCommand ??= ReactiveCommand.Create(() => { Messenger.Default.Send(new PrivacyDialogMessage()); });

        public ICommand ShowAboutWindowCommand { get; }

        public ICommand ShowHelpWindowCommand { get; }

        /// <summary>
        /// Created lazily like ShowPrivacyCommand; the command runs the async void BackToMainMenu
        /// without awaiting it.
        /// </summary>
        public ICommand ExitCommand => _backToMainMenuCommand ??= ReactiveCommand.Create(BackToMainMenu);

        #endregion


        #region Private Helper Methods

        /// <summary>
        /// async void, so every exception is caught and logged here because no caller can observe
        /// it.
        /// </summary>
        private async void BackToMainMenu()
        {
            try
            {
                Log.VM.Debug("End session button clicked");

                // Only CloseTake is checked here, whereas the settings command checks All.
                if (!await _workModel.CheckBlockingTasksAsync(StateChangeOperationEnum.CloseTake))
                    return;

                // False when there is no active session, in which case the count query is skipped.
                // Example: a session with 0 takes gives false, and the session ends without a
                // dialog.
                bool hasTakes = _activeStudentService.ActiveSession != null
                                && await _unitOfWork.DoReadOnlyAsync(ctx => ctx.GetTakesCountForSession(_activeStudentService.ActiveSession))
                                                    .ConfigureAwait(false) > 0;

                if (hasTakes)
                {
                    // Capture is stopped before the dialog only in Buffering (capture) mode.
                    if (_analysisModeVM.Mode == AnalysisModeEnum.Buffering)
                    {
                        _systemStateModel.StopCapture();
                    }

                    // Bridges the view's callback to this method: WaitOne below blocks the current
                    // thread until the callback calls Set.
                    ManualResetEvent mre = new ManualResetEvent(false);
                    bool wasCancelled = false;

                    ShowEndSessionDialog?.Invoke(new EndSessionDialogVM(_workModel, _activeStudentService, _unitOfWork),
                        result =>
                        {
                            // Any result other than Cancel counts as going ahead with ending the
                            // session.
                            wasCancelled = result == EndSessionResultEnum.Cancel;
                            mre.Set();
                        });

                    mre.WaitOne();

                    // A cancelled dialog leaves the session open; both branches otherwise end it
                    // with the same false argument.
                    if (!wasCancelled)
                        await _workModel.EndWorkSessionAsync(false);
                }
                else
                {
                    await _workModel.EndWorkSessionAsync(false);
                }
            }
            catch (Exception ex)
            {
                // A failure before EndWorkSessionAsync leaves the session open, and only this log
                // records it.
                Log.VM.Error(ex, "Failed");
            }
        }


        #endregion

        #region Implementation of IDisposable
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                // Disposes the group once; the _isDisposed guard makes later calls no-ops.
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion
    }
}
