/*
 * Drives the analysis screen between Neutral, Playback and Buffering. Assigning Mode first picks a
 * view mode from the current system state, then reconfigures the multi-view, playback and tools
 * for the new mode, and finally starts or stops buffering on the capture model without waiting.
 * Failures in that background call force Mode back to Neutral and stop capture. Window changes on
 * either video viewport are debounced and, after a short delay, make the multi-view sync angle
 * order from that viewport; one shared flag lets only one sync run at a time across both
 * viewports.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Threading.Tasks;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.GUI;
using static MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace TelnoRen.ViewModel.Analysis
{
    public class AnalysisModeVM : ReactiveObject, IAnalysisModeVM
    {
        /// <summary>
        /// A viewport change arriving sooner than this after the last accepted change on the same
        /// viewport is dropped; e.g. accepted at 0 ms, a change at 30 ms is ignored and one at 60
        /// ms is accepted.
        /// </summary>
        private static readonly TimeSpan MinUpdateInterval = TimeSpan.FromMilliseconds(50);
        
        private readonly IAnalysisLessonRecordingVM _analysisLessonRecordingVM;
        private readonly ICaptureModel _captureModel;
        private readonly IMultiViewVM _multiView;
        private readonly IPlaybackVM _playback;
        private readonly IPlaybackModel _playbackModel;
        private readonly IMessenger _messenger;
        private readonly IStationModel _stationModel;
        private readonly ISystemStateModel _systemStateModel;

        private readonly IToolsVM _toolsVM;
        private bool _isDisposed;
        private AnalysisModeEnum _mode;
        /// <summary>
        /// HideDataboxes as last seen in Playback or Buffering; it starts false, so the first entry
        /// into either mode shows the databoxes.
        /// </summary>
        private bool _previewHideDataboxesValue;

        /// <summary>
        /// One timestamp per viewport; MinValue makes the first change on each viewport always pass
        /// the debounce.
        /// </summary>
        private DateTime _lastViewPortAUpdate = DateTime.MinValue;
        private DateTime _lastViewPortBUpdate = DateTime.MinValue;
        /// <summary>
        /// Shared by both viewport handlers: while one handler waits or syncs, changes on either
        /// viewport are dropped rather than queued.
        /// </summary>
        private bool _isUpdatingOrder = false;
        private readonly IDataBoxLayoutFlagsModel _dataBoxLayoutFlagsModel;
        /// <summary>
        /// Used for both the debounce clock and the handlers' delay, so one substituted provider
        /// controls all timing.
        /// </summary>
        private readonly TimeProvider _timeProvider;

        public AnalysisModeVM(ICaptureModel captureModel, IMultiViewVM multiView,
            IAnalysisCaptureVM analysisCapture, IAnalysisLessonRecordingVM analysisLessonRecordingVM,
            ISystemStateModel systemStateModel, IPlaybackModel playbackModel,
            IToolsVM toolsVM,
            IPlaybackVM playback,
            IDataBoxLayoutFlagsModel dataBoxLayoutFlagsModel,
        IStationModel stationModel, IMessenger messenger, TimeProvider timeProvider = null
        )
        {
            _captureModel = captureModel;
            _systemStateModel = systemStateModel;
            _stationModel = stationModel;
            _playbackModel = playbackModel;
            _toolsVM = toolsVM;
            _playback = playback;
            _multiView = multiView;
            _analysisLessonRecordingVM = analysisLessonRecordingVM;
            _dataBoxLayoutFlagsModel = dataBoxLayoutFlagsModel;
            _messenger = messenger;
            // Falls back to the real clock when no provider is injected.
            _timeProvider = timeProvider ?? TimeProvider.System;

            AnalysisCapture = analysisCapture;
            // These three subscriptions are the ones Dispose removes; any new subscription needs a
            // matching removal there.
            _analysisLessonRecordingVM.ShowLessonPreviewDialog += HandleShowLessonPreviewDialog;

            _multiView.VideoViewA.ViewPortWindowsChanged += HandleViewPortWindowsAChanged;
            _multiView.VideoViewB.ViewPortWindowsChanged += HandleViewPortWindowsBChanged;

            // Setting through the property, not the field, runs the full Neutral setup and stops
            // buffering at construction.
            Mode = AnalysisModeEnum.Neutral;
        }

        public IAnalysisCaptureVM AnalysisCapture { get; }

        public AnalysisModeEnum Mode
        {
            get => _mode;
            set
            {
                // The databox visibility of Playback or Buffering is remembered before leaving it,
                // so returning to either restores the user's choice; Neutral always forces them
                // hidden and is not recorded.
                if (_mode != AnalysisModeEnum.Neutral && _mode != default)
                {
                    // The snapshot is taken even when value equals the current mode, because it
                    // happens before the equality check.
                    _previewHideDataboxesValue = _multiView.HideDataboxes;
                }
                // Re-assigning the current mode returns here, so it neither resets the view nor
                // starts or stops buffering.
                if (_mode == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _mode, value);

                // The view mode follows the system state, not the new mode: in Playback the
                // previous playback layout returns; in Capture the previous buffering layout
                // returns unless it was plain Video, in which case the license default is used.
                // Any other non-default state throws, and by then the new mode is already stored
                // and announced.
                switch (_systemStateModel.SystemState)
                {
                    case SystemStateEnum.Playback:
                        _multiView.AnalysisViewMode = _multiView.PreviousPlaybackMode;
                        break;
                    case SystemStateEnum.Capture:
                        _multiView.AnalysisViewMode = _multiView.PreviousBufferingMode.ViewMode != ViewMode.Video
                            ? _multiView.PreviousBufferingMode
                            : GetDefaultViewModeAvailable();
                        break;
                    case default(SystemStateEnum):
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                switch (value)
                {
                    case AnalysisModeEnum.Neutral:
                        AnalysisCapture.IsArmButtonChecked = false;
                        _multiView.HideDataboxes = true;
                        _multiView.VideoViewA.ShowCaptureWindows = false;
                        _multiView.VideoViewA.ShowPlaybackWindows = false;
                        _multiView.VideoViewB.ShowCaptureWindows = false;
                        _multiView.VideoViewB.ShowPlaybackWindows = false;
                        _multiView.CameraLayoutEnabled = false;
                        _multiView.FillEnabled = false;
                        _playback.Disable();
                        _toolsVM.IsEnabled = false;
                        break;
                    case AnalysisModeEnum.Playback:
                        AnalysisCapture.IsArmButtonChecked = false;
                        _multiView.HideDataboxes = _previewHideDataboxesValue;
                        _multiView.VideoViewA.ShowCaptureWindows = false;
                        _multiView.VideoViewA.ShowPlaybackWindows = true;
                        _multiView.VideoViewB.ShowCaptureWindows = false;
                        _multiView.VideoViewB.ShowPlaybackWindows = true;
                        _multiView.CameraLayoutEnabled = true;
                        _multiView.FillEnabled = true;
                        _playback.Enable();
                        _toolsVM.IsEnabled = true;
                        break;
                    case AnalysisModeEnum.Buffering:
                        // Buffering cannot stay in the Analysis view mode, so it is swapped for
                        // the license default, which throws if no main view mode is licensed.
                        if (_multiView.AnalysisViewMode.ViewMode == ViewMode.Analysis)
                        {
                            _multiView.AnalysisViewMode = GetDefaultViewModeAvailable();
                        }
                        
                        // The arm button is checked only in Buffering; the other two modes clear
                        // it.
                        AnalysisCapture.IsArmButtonChecked = true;
                        _multiView.HideDataboxes = _previewHideDataboxesValue;
                        _playback.Disable();
                        _multiView.CameraLayoutEnabled = true;
                        _multiView.FillEnabled = true;
                        _toolsVM.IsEnabled = true;
                        _multiView.VideoViewA.ShowCaptureWindows = true;
                        _multiView.VideoViewA.ShowPlaybackWindows = false;
                        _multiView.VideoViewB.ShowCaptureWindows = true;
                        _multiView.VideoViewB.ShowPlaybackWindows = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }

                // Manually execute so that buttons, etc, ain't messed up when disabled
                // since the change in state above won't trigger any changed event.
                HandleViewPortWindowsAChanged(ViewPort.A);

                // Only Buffering starts buffering; Neutral and Playback both stop it.
                var startBuffering = value == AnalysisModeEnum.Buffering;
                // Fire-and-forget: the setter returns before buffering starts or stops, and
                // failures come back later by forcing Mode to Neutral. Every non-Buffering mode,
                // including Playback, stops buffering.
                StartStopBufferingAsync(startBuffering);
            }
        }

        /// <summary>
        /// Picks SingleSwing, then Detailed, then DataCentric, by license flag; throws when none is
        /// licensed, which surfaces through the Mode setter.
        /// </summary>
        private IViewModeEntryVM GetDefaultViewModeAvailable()
        {
            if (_dataBoxLayoutFlagsModel.IsSingleAvailable.Value)
            {
                return _multiView.GetViewModeFromEnum(ViewMode.SingleSwing);
            }
            
            if (_dataBoxLayoutFlagsModel.IsDetailedAvailable.Value)
            {
                return _multiView.GetViewModeFromEnum(ViewMode.Detailed);
            }
            
            if (_dataBoxLayoutFlagsModel.IsDataCentricAvailable.Value)
            {
                return _multiView.GetViewModeFromEnum(ViewMode.DataCentric);
            }

            throw new InvalidOperationException("At least one of the main view modes must be enabled in the license for use.");
        }

        /// <summary>
        /// Only detaches event handlers; injected view models are not disposed here. Setting the
        /// flag in finally makes a second call a no-op even if an unsubscribe threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                _analysisLessonRecordingVM.ShowLessonPreviewDialog -= HandleShowLessonPreviewDialog;

                _multiView.VideoViewA.ViewPortWindowsChanged -= HandleViewPortWindowsAChanged;
                _multiView.VideoViewB.ViewPortWindowsChanged -= HandleViewPortWindowsBChanged;
            }
            finally
            {
	            _isDisposed = true;
            }
        }
        /// <summary>
        /// Halts whatever the current mode is running before the lesson preview dialog appears:
        /// pauses playback in Playback, stops capture in Buffering, and does nothing in Neutral.
        /// The dialog view model argument is not used, and an unknown mode throws.
        /// </summary>
        private void HandleShowLessonPreviewDialog(ILessonPreviewDialogVM lessonPreviewDialogVM)
        {
            switch (Mode)
            {
                case AnalysisModeEnum.Playback:
                    _playbackModel.Pause();
                    break;
                case AnalysisModeEnum.Buffering:
                    _systemStateModel.StopCapture();
                    break;
                case AnalysisModeEnum.Neutral:
                    // Do nothing.
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Applies three gates in order: the 50 ms debounce, the shared in-flight flag, and the
        /// global reordering flag. The timestamp is updated only after all of them pass, so
        /// rejected events do not extend the debounce window. Being async void, an exception from
        /// the sync is not observed by the caller.
        /// </summary>
        private async void HandleViewPortWindowsAChanged(ViewPort viewport)
        {
            var now = _timeProvider.GetLocalNow().LocalDateTime;
            if (now - _lastViewPortAUpdate < MinUpdateInterval)
            {
                // Debounce very rapid changes, but no dead zone.
                return;
            }
            
            // A change on this viewport while B's handler is still waiting or syncing is
            // discarded.
            if (_isUpdatingOrder)
            {
                return;
            }

            if (VideoViewVM.IsGlobalReorderingInProgress)
            {
                return;
            }
            
            _lastViewPortAUpdate = now;
            
            try
            {
                // The flag is raised before the await and cleared in finally, so it also resets
                // after the disposed early return or an exception.
                _isUpdatingOrder = true;
                
                // Let the VideoViews update their AvailableProcessAnglesWithCurrents first
                await Task.Delay(TimeSpan.FromMilliseconds(100), _timeProvider).ConfigureAwait(true);
                
                // Check if we've been disposed while waiting
                if (_isDisposed)
                {
                    // Disposal during the delay skips the sync; the finally still clears the flag.
                    return;
                }
                
                // Uses viewport A as the source of the angle order.
                _multiView.SyncAngleOrderBetweenViewPorts(ViewPort.A);
            }
            
            finally
            {
                _isUpdatingOrder = false;
            }
        }

        /// <summary>
        /// Mirrors the viewport A handler with its own timestamp, but shares the in-flight flag, so
        /// a sync from A blocks B and B blocks A.
        /// </summary>
        private async void HandleViewPortWindowsBChanged(ViewPort viewport)
        {
            var now = _timeProvider.GetLocalNow().LocalDateTime;
            if (now - _lastViewPortBUpdate < MinUpdateInterval)
            {
                // Debounce very rapid changes, but no dead zone.
                return;
            }
            
            if (_isUpdatingOrder)
            {
                return;
            }

            if (VideoViewVM.IsGlobalReorderingInProgress)
            {
                return;
            }
            
            // The timestamp is recorded only once every gate above has passed.
            _lastViewPortBUpdate = now;
            
            try
            {
                _isUpdatingOrder = true;
                
                // Let the VideoViews update their AvailableProcessAnglesWithCurrents first
                await Task.Delay(TimeSpan.FromMilliseconds(100), _timeProvider).ConfigureAwait(true);
                
                // Check if we've been disposed while waiting
                if (_isDisposed)
                {
                    return;
                }
                
                // Uses viewport B as the source of the angle order.
                _multiView.SyncAngleOrderBetweenViewPorts(ViewPort.B);
            }
            finally
            {
                _isUpdatingOrder = false;
            }
        }

        /// <summary>
        /// Runs detached from the Mode setter, so every failure must be handled in the catches
        /// below. Catch order matters: the filtered NoCaptureSourceEnabled case must precede the
        /// general CaptureModelExceptionType catch, and video errors outside the three listed types
        /// fall through to the final catch. If the multi-view is missing, it returns before
        /// touching the capture model.
        /// </summary>
        private async void StartStopBufferingAsync(bool startBuffering)
        {
            if (_multiView == null)
            {
                return;
            }

            try
            {
                if (startBuffering)
                {
                    // ConfigureAwait(true) keeps the catch blocks, which set Mode and touch view
                    // state, on the UI thread.
                    await _captureModel.StartBufferingAsync().ConfigureAwait(true);
                }
                else
                {
                    // Runs for Neutral and Playback alike, including the Neutral set in the
                    // constructor.
                    await _captureModel.StopBufferingAsync().ConfigureAwait(true);
                }
            }
            catch (CaptureModelExceptionType e) when (e.ExceptionType == CaptureModelExceptionTypeEnum.NoCaptureSourceEnabled)
            {
                // This happens when the user have switched stations that's missing controllers from the one being worked with.
                // at this point the user would have been asked if he wanted to proceed. Since this is the answer to the question, naturally the 
                // VKMs should not be affected and made complex by popping up a MessageBox, so we just let this slip by.
                if (_stationModel.IsSwitchingStation)
                {
                    // During a station switch this failure is dropped silently: Mode, system state
                    // and log are left unchanged.
                    return;
                }

                // Falling back to Neutral re-enters the Mode setter, which starts another
                // stop-buffering call; buffering is expected to tolerate being stopped when
                // already stopped.
                Mode = AnalysisModeEnum.Neutral;
                // Capture is stopped after Mode has already been forced to Neutral.
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start/stop buffering");

				// Only this failure shows a dialog; the other failures below are just logged after
				// falling back to Neutral.
				_messenger.Send(new TelnoRenDialogMessage( "No capture sources enabled",
				"You do not have any capture sources enabled.\nPlease go to Settings - Hardware or Settings - Cameras to enable capture sources.",
				MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Error));
            }
            catch (CaptureModelExceptionType e)
            {
                // Catches every other capture model error type; it is only logged, with no dialog.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start/stop buffering");
            }
            catch (CalibrationCouldNotStartException e)
            {
                // Calibration failure falls back the same way as the capture errors above.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start buffering since calibration failed");
            }
            catch (PressurePadConnectNoReplyException e)
            {
                // Same fallback when the pressure pad does not answer on connect.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start buffering since the pressure pad did not answer on connect");
            }
            catch (AudioTriggerDeviceException e)
            {
                // Same fallback when the audio trigger device fails.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start buffering since the microphone did not start");
            }
            catch (VideoException e) when (e.ErrorType is VideoErrorEnum.ArgumentOutOfRange
                                               or VideoErrorEnum.ConfigurationError
                                               or VideoErrorEnum.VideoInputInUse)
            {
                // Only argument-out-of-range, configuration and input-in-use video errors land
                // here and are logged as warnings.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Warn(e, "Failed to start/stop buffering");
            }
            catch (Exception e)
            {
                // Any failure not matched above still falls back to Neutral, but is logged at
                // Error level instead of Warn.
                Mode = AnalysisModeEnum.Neutral;
                _systemStateModel.StopCapture();

                Log.VM
                    .Error(e, "Unknown error when trying to start/stop buffering");
            }
        }
    }
}
