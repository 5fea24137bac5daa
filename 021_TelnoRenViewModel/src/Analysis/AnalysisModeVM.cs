/*
 * Switches the analysis screen between Lesson, Preview and CaptureFull modes. Each switch
 * reconfigures the shared multi-view, playback, tools and arm button, then starts or stops capture
 * buffering to match. All of this happens in the Mode setter: it restores a view mode for the
 * current system state, applies the settings for the new mode, asks for an angle-order sync from
 * viewport A, and starts buffering work without awaiting it. If buffering fails, the error
 * handlers set Mode back to Lesson, which runs the same setter again. Window-change events from
 * both video views are debounced and share one in-progress flag, so only one angle-order sync runs
 * at a time.
 */
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;

namespace TelnoRen.ViewModel.Analysis
{

    public class AnalysisModeVM : ReactiveUI.ReactiveObject, IAnalysisModeVM, IDisposable
    {
        private readonly IAnalysisLessonRecordingVM _analysisLessonRecordingVM;
        private readonly ICaptureModel _captureModel;
        private readonly IMultiViewVM _multiView;
        private readonly IPlaybackVM _playback;
        private readonly IPlaybackModel _playbackModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IToolsVM _toolsVM;

        private bool _isDisposed;
        private AnalysisModeEnum _mode;
        /// <summary>
        /// An event is dropped if it arrives within 50 ms of the last accepted event for the same
        /// viewport. Each viewport keeps its own timestamp in the two fields below, and both start
        /// at MinValue, so the first event passes this check.
        /// </summary>
        private static readonly TimeSpan MinUpdateInterval = TimeSpan.FromMilliseconds(50);
        private DateTime _lastViewPortAUpdate = DateTime.MinValue;
        private DateTime _lastViewPortBUpdate = DateTime.MinValue;
        /// <summary>
        /// Saves the databox-hiding choice because Lesson forces databoxes hidden. It is refreshed
        /// on each Mode assignment made while in Preview or CaptureFull, and written back when
        /// entering either of those modes.
        /// </summary>
        private bool _previewHideDataboxesValue;
        /// <summary>
        /// Shared by both viewport handlers: while one sync is pending, change events from either
        /// viewport are ignored, including any raised synchronously by the sync itself.
        /// </summary>
        private bool _isUpdatingOrder;

        private readonly IDataBoxLayoutFlagsModel _dataBoxLayoutFlagsModel;

        public AnalysisModeVM(ICaptureModel captureModel,
            IMultiViewVM multiView,
            IAnalysisCaptureVM analysisCapture,
            IAnalysisLessonRecordingVM analysisLessonRecordingVM,
            ISystemStateModel systemStateModel,
            IPlaybackModel playbackModel,
            IToolsVM toolsVM,
            IPlaybackVM playback,
            IDataBoxLayoutFlagsModel dataBoxLayoutFlagsModel
            )
        {
            _captureModel = captureModel;
            _systemStateModel = systemStateModel;
            _playbackModel = playbackModel;
            _toolsVM = toolsVM;
            _playback = playback;
            _multiView = multiView;
            _analysisLessonRecordingVM = analysisLessonRecordingVM;
            AnalysisCapture = analysisCapture;
            _dataBoxLayoutFlagsModel = dataBoxLayoutFlagsModel;

            _analysisLessonRecordingVM.ShowLessonPreviewDialog += HandleShowLessonPreviewDialog;
            _multiView.VideoViewA.ViewPortWindowsChanged += HandleViewPortWindowsAChanged;
            _multiView.VideoViewB.ViewPortWindowsChanged += HandleViewPortWindowsBChanged;
            // This runs the full setter, so every field above must already be assigned. It throws
            // ArgumentOutOfRangeException if the system state is not Playback, Buffering or
            // Preview, unless _mode already equals Lesson and the setter returns early.
            Mode = AnalysisModeEnum.Lesson;
        }

        public IAnalysisCaptureVM AnalysisCapture { get; }

        public AnalysisModeEnum Mode
        {
            get => _mode;
            set
            {
                //if current mode is preview or capture store the highlight state, because we force it to true in certain cases and need to restore later.
                if (_mode == AnalysisModeEnum.Preview || _mode == AnalysisModeEnum.CaptureFull)
                {
                    // This runs before the equality check, so assigning the current mode again
                    // still refreshes the saved value. Example: in Preview with databoxes shown,
                    // switching to Lesson saves false here, Lesson then forces true, and going
                    // back to Preview restores false.
                    _previewHideDataboxesValue = _multiView.HideDataboxes;
                }
                
                if (_mode == value)
                {
                    return;
                }

                // The field changes and notification is raised before the state switch below, so
                // if that switch or the mode switch throws, the new mode is still kept.
                this.RaiseAndSetIfChanged(ref _mode, value);
                switch (_systemStateModel.SystemState)
                {
                    case SystemStateEnum.Playback:
                        // Playback and Buffering each restore the view mode remembered for that
                        // state, then fall through to the per-mode configuration under Preview.
                        _multiView.AnalysisViewMode = _multiView.PreviousPlaybackMode;
                        goto case SystemStateEnum.Preview;
                    case SystemStateEnum.Buffering:
                        // A remembered Ball layout is not restored; the first licensed default
                        // layout is used instead.
                        _multiView.AnalysisViewMode = _multiView.PreviousBufferingMode.ViewMode == ViewMode.Ball
                            ? GetDefaultViewModeAvailable()
                            : _multiView.PreviousBufferingMode;
                        goto case SystemStateEnum.Preview;
                    case SystemStateEnum.Preview:
                        switch (value)
                        {
                            case AnalysisModeEnum.Lesson:
                                AnalysisCapture.IsArmButtonChecked = false;
                                //store current hideDataBox state and force to true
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
                            case AnalysisModeEnum.Preview:
                                AnalysisCapture.IsArmButtonChecked = false;
                                //restore user set hideDataBox state.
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
                            case AnalysisModeEnum.CaptureFull:
                                if (_multiView.AnalysisViewMode.ViewMode == ViewMode.TripleGraph)
                                {
                                    _multiView.AnalysisViewMode = GetDefaultViewModeAvailable();
                                }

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
                        // Calls the A handler directly so the angle order is synced from viewport
                        // A after the window toggles above. The debounce and in-progress checks
                        // still apply, so this request can be dropped.
                        HandleViewPortWindowsAChanged(ViewPort.A);

                        var newModeIsBuffering = value == AnalysisModeEnum.CaptureFull;
                        // Not awaited, so the setter returns before buffering has started or
                        // stopped; a later failure resets Mode to Lesson from the exception
                        // handlers. Every mode other than CaptureFull stops buffering.
                        StartStopBufferingAsync(newModeIsBuffering);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Checks the license flags in the order Single, Detailed, DataCentric, where DataCentric
        /// maps to ViewMode.Full. Example: with Single off and Detailed on, Detailed is returned
        /// even if DataCentric is also on.
        /// </summary>
        private IViewModeEntryVM GetDefaultViewModeAvailable()
        {
            //FL00002522 - License needs to control which display is ON; Fallback must pick first available
            if (_dataBoxLayoutFlagsModel.IsSingleAvailable.Value)
                return _multiView.GetViewModeFromEnum(ViewMode.Single);
            else if (_dataBoxLayoutFlagsModel.IsDetailedAvailable.Value)
                return _multiView.GetViewModeFromEnum(ViewMode.Detailed);
            else if (_dataBoxLayoutFlagsModel.IsDataCentricAvailable.Value)
                return _multiView.GetViewModeFromEnum(ViewMode.Full);
            else
                throw new InvalidOperationException("At least one of the main view modes must be enabled in the license for use.");
        }

        /// <summary>
        /// Only detaches the three handlers attached in the constructor; the injected objects are
        /// not disposed. The flag is set in finally, so a second call returns at once even if
        /// detaching threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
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
        /// Before the lesson preview dialog opens, live media is halted: Preview pauses playback,
        /// CaptureFull stops capture, and Lesson needs nothing. The dialog argument is not used.
        /// </summary>
        private void HandleShowLessonPreviewDialog(ILessonPreviewDialogVM lessonPreviewDialogVM)
        {
            switch (Mode)
            {
                case AnalysisModeEnum.Preview:
                    _playbackModel.Pause();
                    break;
                case AnalysisModeEnum.CaptureFull:
                    _systemStateModel.StopCapture();
                    break;
                case AnalysisModeEnum.Lesson:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Collapses a burst of events into one sync. Example: an event at 0 ms is accepted and
        /// waits 100 ms. One at 30 ms fails the 50 ms check, and one at 70 ms passes it but finds
        /// _isUpdatingOrder set. So only the first reaches SyncAngleOrderBetweenViewPorts. The
        /// viewport argument is ignored.
        /// </summary>
        private async void HandleViewPortWindowsAChanged(ViewPort viewport)
        {
            var now = DateTime.Now;
            if (now - _lastViewPortAUpdate < MinUpdateInterval)
                return;
                
            if (_isUpdatingOrder)
                return;
                
            if (VideoViewVM.IsGlobalReorderingInProgress)
                return;
                
            _lastViewPortAUpdate = now;
            try
            {
                _isUpdatingOrder = true;
                
                // While this delay runs, the flag stays set and absorbs the rest of the burst.
                // ConfigureAwait(true) resumes on the captured context, where the sync and the
                // flag reset then run.
                await Task.Delay(100).ConfigureAwait(true);
                
                _multiView.SyncAngleOrderBetweenViewPorts(ViewPort.A);
            }
            finally
            {
                // Cleared in finally so a throwing sync does not leave both handlers blocked for
                // good.
                _isUpdatingOrder = false;
            }
        }

        /// <summary>
        /// Mirrors the A handler but has its own timestamp and shares the flag, so a pending A sync
        /// also blocks B events. This one syncs starting from viewport B.
        /// </summary>
        private async void HandleViewPortWindowsBChanged(ViewPort viewport)
        {
            var now = DateTime.Now;
            if (now - _lastViewPortBUpdate < MinUpdateInterval)
                return;
                
            if (_isUpdatingOrder)
                return;
                
            if (VideoViewVM.IsGlobalReorderingInProgress)
                return;
                
            _lastViewPortBUpdate = now;
            try
            {
                _isUpdatingOrder = true;
                
                await Task.Delay(100).ConfigureAwait(true);
                
                _multiView.SyncAngleOrderBetweenViewPorts(ViewPort.B);
            }
            finally
            {
                _isUpdatingOrder = false;
            }
        }

        /// <summary>
        /// Called without awaiting from the Mode setter; startBuffering is true only when the new
        /// mode is CaptureFull.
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
                    // ConfigureAwait(true) keeps the catch blocks, including the Mode reset, on
                    // the captured context.
                    await _captureModel.StartBufferingAsync().ConfigureAwait(true);
                }
                else
                {
                    await _captureModel.StopBufferingAsync().ConfigureAwait(true);
                }
            }
            catch (CaptureModelExceptionType e) when (e.ExceptionType == CaptureModelExceptionTypeEnum.NoCameras)
            {
                // Setting Lesson runs the setter again, which stops buffering. If that stop also
                // fails, this handler sets Lesson again; it now equals _mode and returns early, so
                // the recovery cannot loop.
                Mode = AnalysisModeEnum.Lesson;
                _systemStateModel.StopCapture();
                Log.VM.Warn(e, "Failed to start/stop buffering");
                Messenger.Default.Send(new TelnoRenDialogMessage("No capture sources enabled", "You do not have any capture sources enabled.\nPlease go to Settings - Hardware or Settings - Cameras to enable capture sources."));
            }
            catch (CaptureModelExceptionType e)
            {
                Mode = AnalysisModeEnum.Lesson;
                _systemStateModel.StopCapture();
                Log.VM.Warn(e, "Failed to start/stop buffering");
            }
            catch (VideoException e) when (e.ErrorType is VideoExceptionTypeEnum.NoReadCapabilities or VideoExceptionTypeEnum.NoWriteCapabilities)
            {
                Mode = AnalysisModeEnum.Lesson;
                _systemStateModel.StopCapture();
                Log.VM.Warn(e, "Failed to start/stop buffering");
            }
            catch (Exception e)
            {
                // Any other failure is logged as an error rather than a warning, but recovers the
                // same way.
                Mode = AnalysisModeEnum.Lesson;
                _systemStateModel.StopCapture();
                Log.VM.Error(e, "Unknown error when trying to start/stop buffering");
            }
        }
    }

}
