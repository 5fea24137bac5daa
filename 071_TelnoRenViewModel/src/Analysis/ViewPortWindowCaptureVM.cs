/*
 * Wraps a live capture source in a view port window. The constructor builds the base window from
 * the capture device's video source and frame distributor, registers an encoding sink on the video
 * control, feeds subject-focus streams into the zoom state, and follows the latest active capture
 * to decide whether a buffering sink is needed. Dispose releases the subscriptions, sink
 * registrations and event handlers set up here. It runs once, invokes the view port index callback
 * near the end, and always finishes with the base disposal. CreateConfigVM builds a fresh device
 * configuration VM on each call.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Calibration;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Settings.Camera;
using TelnoRen.Utilities;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using IViewPortWindowCaptureVM      = TelnoRen.ViewModel.Interfaces.IViewPortWindowCaptureVM;
using VideoFilterProcessingStateModel = TelnoRen.Model.Calibration.VideoFilterProcessingStateModel;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
///     VM for a view port window that shows a live capture video source.
/// </summary>
public sealed class ViewPortWindowCaptureVM : ViewPortWindowVM, TelnoRen.ViewModel.Interfaces.IViewPortWindowCaptureVM
{
    /// <summary>
    /// Kept so that Dispose removes the same delegate the constructor attached to
    /// DrawingController.UndoEntryAdded.
    /// </summary>
    private readonly MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.UndoEntryAddedEventHandler _onUndoActionAdded;
    /// <summary>
    /// Holds the decrementViewPortIndex callback. Dispose invokes it once, after the other
    /// releases.
    /// </summary>
    private readonly Action _disposeAction;
    private readonly VideoViewVM                                         _videoViewVM;
    private readonly ISettingsModel                                      _settingsModel;
    /// <summary>
    /// Holds the subject-focus and active-capture subscriptions. Dispose releases it first, so no
    /// callback can run UpdateVideoSinkBuffering after the sinks are released.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new DisposableGroup();
    /// <summary>
    /// Stays 0 until Dispose starts, then becomes 1. It is swapped atomically, so a second or
    /// concurrent Dispose call returns at once.
    /// </summary>
    private          int _disposeState;

    private ReactiveCommand<Unit, Unit>? _openQuickConfigCommand;

    /// <inheritdoc/>
    public override ICommand OpenQuickConfigCommand
    {
        get
        {
            // Created on the first read and reused afterwards, so every binding gets the same
            // command instance.
            return _openQuickConfigCommand ??= ReactiveCommand.Create(RaiseShowQuickConfigDialog);
        }
    }

    private readonly IMessageDialogService _messageDialogService;

    /// <summary>
    ///     Capture source.
    /// </summary>
    public ICaptureModelSourceVideo CaptureSource { get; }

    private readonly IDisposable? _activeCaptureSub;
    private readonly IDisposable? _sinkEncodingReg;
    /// <summary>
    /// Not readonly because UpdateVideoSinkBuffering replaces it each time the buffering sink is
    /// registered again.
    /// </summary>
    private          IDisposable? _sinkBufferingReg;
    private readonly ISubjectFocusModel? _subjectFocusModel;

    private ISubjectFocusModel? SetupSubjectFocus(IMotionCaptureLiveModel?  motionCaptureLiveModel,
        ISubjectFocusModelFactory subjectFocusModelFactory,
        ISchedulers               schedulers)
    {
        // Returns null when the source has no live motion capture model. Dispose uses a
        // null-conditional call on the result, so that case needs no other handling.
        if(motionCaptureLiveModel == null) return null;
        
        // The focus model takes the current pose stream, the person-detected stream and the zoom
        // mode stream from Zoom as its inputs.
        var subjectFocusModel = subjectFocusModelFactory.Create(motionCaptureLiveModel.CurrentFramePose,
                                                                motionCaptureLiveModel.IsPersonDetected,
                                                                Zoom.WhenAnyValue(z => z.ViewPortZoomMode));

        // Both outputs are observed on the UI dispatcher because each subscriber assigns a Zoom
        // property.
        subjectFocusModel.HasMocapData
                         .ObserveOn(schedulers.UiDispatcher)
                         .SubCatchLog(v => Zoom.HasMocapData = v)
                         .AddTo(_subscriptions);

        // A present rectangle is copied field by field into a WPF Rect. For example, X 10, Y 20,
        // Width 100 and Height 50 give Rect(10, 20, 100, 50). An absent rectangle sets
        // SubjectFocusRect to null.
        subjectFocusModel.SubjectFocusRect
                         .ObserveOn(schedulers.UiDispatcher)
                         .SubCatchLog(rect => Zoom.SubjectFocusRect = rect is { } ? new Rect(rect.Value.X,
                                                                                             rect.Value.Y,
                                                                                             rect.Value.Width,
                                                                                             rect.Value.Height) : null)
                         .AddTo(_subscriptions);

        return subjectFocusModel;
    }

    /// <summary>
    /// The base window is built from the capture device's video source, the general settings and
    /// the source's frame distributor before any field of this class is assigned.
    /// </summary>
    public ViewPortWindowCaptureVM(VideoViewVM                      videoViewVM,
        IDataVisualsViewPortVM           dataVisualsViewPortVM,
        ICaptureModelSourceVideo         captureSource,
        IActiveCaptureModel              activeCaptureModel,
        ISettingsModel                   settingsModel,
        MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort,
        DrawControl                      drawControl,
        MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.UndoEntryAddedEventHandler onUndoActionAdded,
        Action                           decrementViewPortIndex,
        IShaderCompiler                  shaderCompiler,
        ISchedulers                      schedulers,
        ISubjectFocusModelFactory        subjectFocusModelFactory,
        IToastVM                         toastVM,
        IMessageDialogService            messageDialogService) :
        base(captureSource.VideoDevice.VideoSource, settingsModel.General, viewPort, drawControl,
                    dataVisualsViewPortVM, shaderCompiler, captureSource.VideoFrameDistributor,
                    null, toastVM)
    {
        CaptureSource = captureSource;
        _videoViewVM      = videoViewVM;
        _settingsModel    = settingsModel;
        _onUndoActionAdded                        = onUndoActionAdded;
        _messageDialogService                     = messageDialogService;

        // Called after the base constructor has run, so the inherited Zoom can be read inside
        // SetupSubjectFocus.
        _subjectFocusModel = SetupSubjectFocus(CaptureSource.MotionCaptureLiveModel,
                                               subjectFocusModelFactory,
                                               schedulers);

        // For each newest active capture, this follows that capture's replay player duration
        // stream. If the capture or any link in that chain is null, it emits a single zero
        // instead. Switch drops the previous capture's stream, so only the latest one drives
        // UpdateVideoSinkBuffering.
        _subscriptions.Add(_activeCaptureSub = activeCaptureModel
                                              .LatestActiveCapture
                                              .Select(v => v?.TakeGatherModel?.ReplayPlayer?.PlaybackService
                                                           .Duration
                                                          ?? Observable.Return(TimeSpan.Zero))
                                              .Switch()
                                              .SubCatchLog(UpdateVideoSinkBuffering));

        // The encoding sink is registered before the canvas is bound to the video size.
        _sinkEncodingReg = CaptureSource.AddVideoSinkEncoding((VideoWithOverlayItemsControl)VideoImageControl);

        // Detached in Dispose through the stored _videoViewVM reference.
        PositionChanged +=  videoViewVM.HandleViewPortWindowPositionChanged;
        DrawingController.UndoEntryAdded += onUndoActionAdded;
        _disposeAction                   =  decrementViewPortIndex;

        // The canvas follows the size of the video element, so drawing uses the window layout.
        drawControl.BindSizeToElement(VideoImageControl);
    }

    /// <summary>
    /// Each call builds a new filter processing state with the default ChArUco calibration config,
    /// and a new config VM around it. Neither is kept here, so the caller owns the result.
    /// </summary>
    public IVideoDeviceConfigVM CreateConfigVM()
    {
        var videoFilterProcessingStateModel = new VideoFilterProcessingStateModel(VideoSource,
                                                                                  _settingsModel.Video,
                                                                                  CalibrationConfig.CharucoDefault);

        return new VideoDeviceConfigVM(CaptureSource.VideoDevice,
                            VideoSource,
                            _settingsModel.Video,
                            videoFilterProcessingStateModel,
                            _settingsModel.Debug,
                            _settingsModel.Gui, _messageDialogService,
                            CaptureSource.VideoFrameDistributor);
    }

    public override void Dispose()
    {
        // Only the call that changes the state from 0 to 1 goes on.
        if(Interlocked.Exchange(ref _disposeState,
                                1) == 1) return;

        try
        {
            // Disposing the subscriptions first stops UpdateVideoSinkBuffering, so the buffering
            // registration released below cannot be recreated.
            _subscriptions.Dispose();

            _subjectFocusModel?.Dispose();

            _sinkEncodingReg?.Dispose();
            _sinkBufferingReg?.Dispose();

            _activeCaptureSub?.Dispose();

            DrawingController.UndoEntryAdded -= _onUndoActionAdded;

            PositionChanged -= _videoViewVM.HandleViewPortWindowPositionChanged;

            _disposeAction?.Invoke();
        }
        finally
        {
            // Runs even if one of the releases above throws.
            base.Dispose();
        }
    }

    /// <summary>
    /// A positive duration releases the buffering sink. A zero duration with video replay enabled
    /// replaces any registration with a new one. With replay disabled, a zero duration changes
    /// nothing. Example: with no active capture, the stream emits zero, so when UseVideoReplay is
    /// true a buffering sink is registered.
    /// </summary>
    private void UpdateVideoSinkBuffering(TimeSpan v)
    {
        if(v > TimeSpan.Zero)
        {
            _sinkBufferingReg?.Dispose();
            return;
        }

        if(_settingsModel.General.UseVideoReplay)
        {
            _sinkBufferingReg?.Dispose();
            // The cast throws if VideoImageControl is not a VideoWithOverlayItemsControl.
            _sinkBufferingReg = CaptureSource.AddVideoSinkBuffering((VideoWithOverlayItemsControl)VideoImageControl);
        }
    }
}
