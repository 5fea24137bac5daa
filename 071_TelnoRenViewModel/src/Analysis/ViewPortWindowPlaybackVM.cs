using System;
using System.Threading;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Entities.Videos;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Kernel;

using System.Collections.Generic;
using IVideoSink = MelraLin.Video.Core.IVideoSink;
using TelnoRen.ViewModel.Helpers;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewPortWindowPlaybackVM : ViewPortWindowVM, IViewPortWindowPlaybackVM, IDisposable
{
    private readonly IPlaybackModel _playbackModel;
    private readonly VideoViewVM _videoViewVM;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IReadOnlyList<IVideoSink> _registeredSinks;
    private readonly DisposableGroup _subscriptions = new DisposableGroup();
    private int _disposeState = 0;

    public ViewPortWindowPlaybackVM(
        VideoViewVM videoViewVM,
        IDataVisualsViewPortVM dataVisualsViewPortVM,
        // From initial config
        VideoSource videoSource,
        int positionTag,
        GeneralSettings generalSettings,
        IPlaybackModel playbackModel,
        DrawControl drawControl,
        ViewPort viewPort,
        IShaderCompiler shaderCompiler,
        IUnitOfWork unitOfWork,
        IVideoFrameDistributor videoFrameDistributor,
        IMotionCapturePlaybackModel motionCapturePlaybackModel,
        IPoseModel poseModel,
        DataVisualViewIdentifier dataVisualViewIdentifier,
        ISchedulers schedulers,
        IToastVM toastVM)
        : base(videoSource, generalSettings, viewPort, drawControl, dataVisualsViewPortVM, shaderCompiler, videoFrameDistributor, null, toastVM)
    {
        ArgumentNullException.ThrowIfNull(motionCapturePlaybackModel);
        ArgumentNullException.ThrowIfNull(poseModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        _videoViewVM = videoViewVM;
        _playbackModel = playbackModel;
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));

        PositionTag = positionTag;

        DrawingController.DrawingColor = videoViewVM.DrawingColor;
        DrawingController.DrawingThickness = videoViewVM.DrawingThickness;
        DrawingController.DrawingTool = videoViewVM.DrawingTool.ToWpfDrawingTool();
        PositionChanged += videoViewVM.HandleViewPortWindowPositionChanged;
        // The same list instance is handed to ReleaseSinks on dispose, so it is kept in a field.
        _registeredSinks = new IVideoSink[]
        {
            (IVideoSink)VideoImageControl,
        };
        _playbackModel.SetSinks(positionTag, _registeredSinks);

        // Read from the playback model instead of defaulting, so the pane reflects the clip's
        // current sync state.
        _enabled = playbackModel.GetVideoClipEnabled(PositionTag);

        // Only stored video clips carry a database flag for CCM; for other sources CanToggleCcm
        // and IsCcmEnabled keep their base values.
        if (VideoSource is VideoSourceVideoClip videoSourceClip)
        {
            // A missing clip row gives null, which counts as "not baked in", so the CCM toggle
            // stays available.
            var isCcmAppliedDuringCapture = _unitOfWork.DoReadOnly(db =>
            {
                var dbClip = db.VideoClips.GetVideoClip(videoSourceClip.VideoClipId);
                return dbClip?.CcmAppliedDuringCapture;
            });

            // Account for live session clips get de-mosaic'd, then captured with CCM baked in during capture.
            CanToggleCcm = !isCcmAppliedDuringCapture.HasValue || !isCcmAppliedDuringCapture.Value;
            IsCcmEnabled = VideoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled;
        }

        // Determine zoom mode from the video view; Subject Focus is only entered once mocap data arrives
        var hasMocap = videoSource.IsMotionCaptureEnabled;
        Zoom.HasMocapData = hasMocap;
        
        // SubjectFocus is never inherited directly: it is mapped to ZoomFree here and entered only
        // once the first position sample arrives.
        if (hasMocap)
        {
            // There's mocap data - start from the inherited mode and let the subscriptions switch to Subject Focus
            Zoom.ViewPortZoomMode = videoViewVM.ViewPortZoomMode == VideoZoomModeEnum.SubjectFocus 
                ? VideoZoomModeEnum.ZoomFree  // Fallback if they had SubjectFocus selected
                : videoViewVM.ViewPortZoomMode;
            
            SetupSubjectFocusSubscription(motionCapturePlaybackModel, poseModel, dataVisualViewIdentifier, schedulers);
        }
        else
        {
            // No mocap data - use inherited zoom mode (but SubjectFocus isn't available)
            Zoom.ViewPortZoomMode = videoViewVM.ViewPortZoomMode == VideoZoomModeEnum.SubjectFocus 
                ? VideoZoomModeEnum.ZoomFree  // SubjectFocus not available without data
                : videoViewVM.ViewPortZoomMode;
        }
    }

    private void SetupSubjectFocusSubscription(
        IMotionCapturePlaybackModel motionCapturePlaybackModel,
        IPoseModel poseModel,
        DataVisualViewIdentifier dataVisualViewIdentifier,
        ISchedulers schedulers)
    {
        // Subscribe to position data stream to track data availability
        motionCapturePlaybackModel
            .GetPositionData(dataVisualViewIdentifier)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(positionDataOpt =>
            {
                // Zoom.HasMocapData starts from the source's capture flag but is then overwritten
                // by every emission, so an empty sample hides the option again.
                var hasData = positionDataOpt.HasValue;
                Zoom.HasMocapData = hasData;
                
                // Data is no longer available AND we're using SubjectFocus -> fall back to ZoomFree
                if (!hasData && Zoom.ViewPortZoomMode == VideoZoomModeEnum.SubjectFocus)
                {
                    Zoom.ViewPortZoomMode = VideoZoomModeEnum.ZoomFree;
                }
            })
            .AddTo(_subscriptions);
        
        // Set the subject focus rect on the first valid position data
        motionCapturePlaybackModel
            .GetPositionData(dataVisualViewIdentifier)
            .Where(opt => opt.HasValue)
            .Select(opt => opt.Value)
            .Take(1)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(positionData =>
            {
                // Update subject focus rect regardless of zoom mode (mode will enable it when ready)
                UpdateSubjectFocusRect(poseModel, positionData);
                
                // Enable SubjectFocus mode only if we were in ZoomFree mode (fallback), not if user explicitly chose a different mode
                if (Zoom.ViewPortZoomMode == VideoZoomModeEnum.ZoomFree)
                    Zoom.ViewPortZoomMode = VideoZoomModeEnum.SubjectFocus;
            })
            .AddTo(_subscriptions);
        
        // Keep updating the rect while in SubjectFocus mode, as position data or zoom mode change
        // Use WhenAnyValue to always get the latest zoom mode,
        // preventing stale reads if the mode changes between emissions.
        motionCapturePlaybackModel
            .GetPositionData(dataVisualViewIdentifier)
            .CombineLatest(
                Zoom.WhenAnyValue(z => z.ViewPortZoomMode),
                (positionDataOpt, zoomMode) => (positionDataOpt, zoomMode))
            .Where(t => t.zoomMode == VideoZoomModeEnum.SubjectFocus)
            .Select(t => t.positionDataOpt)
            .Where(opt => opt.HasValue)
            .Select(opt => opt.Value)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(positionData =>
            {
                UpdateSubjectFocusRect(poseModel, positionData);
            })
            .AddTo(_subscriptions);
    }
    
    /// <summary>
    /// Empty pose bounds clear the rect instead of keeping the previous subject frame.
    /// </summary>
    private void UpdateSubjectFocusRect(IPoseModel poseModel, PositionData positionData)
    {
        // A padding of 0.2 widens the tracked bounds; with no phase times the whole sample is
        // aggregated.
        var boundingBox = poseModel.GetAggregatedBoundingBox(
            positionData: positionData,
            startTime: null,
            endTime: null,
            padding: 0.2f);
        
        if (!boundingBox.HasValue)
        {
            Zoom.SubjectFocusRect = null;
            return;
        }
        
        var rect = new Rect(
            boundingBox.Value.X,
            boundingBox.Value.Y,
            boundingBox.Value.Width,
            boundingBox.Value.Height);
        
        Zoom.SubjectFocusRect = rect;
    }

    public int PositionTag { get; }

    /// <summary>
    /// Gets or sets whether this clip is enabled for synchronized playback.
    /// Also passes the value on to the playback model.
    /// </summary>
    public override bool Enabled
    {
        get => _enabled;
        // The playback model is told on every set, even when RaiseAndSetIfChanged found no change.
        set
        {
            this.RaiseAndSetIfChanged(ref _enabled, value);
            _playbackModel.SetVideoClipEnabled(PositionTag, value);
        }
    }


    public override double VideoRotateAngle
    {
        get => base.VideoRotateAngle;
        protected set
        {
            // Compared against the stored integer rotation, so a fractional angle that truncates
            // to the stored value neither updates nor saves.
            if (VideoSource.SettingsCommon.Rotate == (int)value)
                return;

            base.VideoRotateAngle = value;
            // Only stored clips are persisted; other sources change for this session only.
            if (VideoSource is VideoSourceVideoClip videoClip)
                videoClip.SaveVideoClip(_unitOfWork);
        }
    }

    // Video flip property
    public override bool IsVideoFlipped
    {
        get => base.IsVideoFlipped;
        set
        {
            // The equality checks keep repeated binding writes from triggering a database save
            // each time.
            if (base.IsVideoFlipped == value)
                return;

            base.IsVideoFlipped = value;
            if (VideoSource is VideoSourceVideoClip videoClip)
                videoClip.SaveVideoClip(_unitOfWork);
        }
    }

    // Video mirror property
    public override bool IsVideoMirrored
    {
        get => base.IsVideoMirrored;
        set
        {
            if (base.IsVideoMirrored == value)
                return;

            base.IsVideoMirrored = value;
            if (VideoSource is VideoSourceVideoClip videoClip)
                videoClip.SaveVideoClip(_unitOfWork);
        }
    }

    public override System.Windows.Input.ICommand? OpenQuickConfigCommand => null;

    public override bool IsCcmEnabled
    {
        get => base.IsCcmEnabled;
        set
        {
            // The order matters: the filter settings are updated first, then the transforms are
            // rebuilt, then a frame is re-rendered, and only then is the clip saved, so the
            // picture matches the stored state.
            if (base.IsCcmEnabled == value)
                return;
            base.IsCcmEnabled = value;
            VideoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled = value;
            VideoSource.UpdateProcessingTransforms();
            _videoSink?.ForceRenderUpdate();
            (VideoSource as VideoSourceVideoClip)?.SaveVideoClip(_unitOfWork);
        }
    }


    public override void Dispose()
    {
        // Interlocked.Exchange makes a second or concurrent Dispose a no-op.
        if (Interlocked.Exchange(ref _disposeState, 1) == 1)
            return;

        try
        {
            // Subscriptions are stopped before the sinks are released, so that no late UI callback
            // touches Zoom during teardown.
            _subscriptions.Dispose();
            PositionChanged -= _videoViewVM.HandleViewPortWindowPositionChanged;
            _playbackModel.ReleaseSinks(PositionTag, _registeredSinks);
        }
        finally
        {
            // base.Dispose runs even if releasing the sinks throws.
            base.Dispose();
        }
    }
}
