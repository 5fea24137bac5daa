/*
 * Playback flavour of a viewport window: it binds one screen position (PositionTag) of the
 * playback model to this window's video control, mirrors that position's enabled state into the
 * model, and saves flip, mirror and rotation changes of a stored video clip through the
 * repository. Zoom mode and drawing colour, thickness and tool are copied once from the owning
 * VideoViewVM at construction. Position changes are forwarded to that VideoViewVM until Dispose
 * removes the subscription and the sink binding.
 */
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Collect.Core.Video;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.Video.Common;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewPortWindowPlaybackVM : ViewPortWindowVM, IViewPortWindowPlaybackVM
{
    // ---- members ------------------------------------------------------------
    readonly IPlaybackModel _playbackModel;
    private readonly VideoViewVM _videoViewVM;
    private readonly IDbRepository _repository;
    private bool _isDisposed = false;
    // -------------------------------------------------------------------------


    public ViewPortWindowPlaybackVM(
        VideoViewVM videoViewVM,
        IDataVisualsViewPortVM dataVisualsViewPortVM,
        VideoSource videoSource,
        Int32 positionTag,
        GeneralSettings generalSettings,
        IPlaybackModel playbackModel,
        DrawControl drawControl,
        ViewPort viewPort,
        IShaderCompiler shaderCompiler,
        IDbRepository repository,
        IVideoFrameDistributor videoFrameDistributor)
         : base(videoSource, generalSettings, viewPort, drawControl, dataVisualsViewPortVM, shaderCompiler, videoFrameDistributor)
    {
        _videoViewVM = videoViewVM;
        _playbackModel = playbackModel;
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));

        PositionTag = positionTag;
        ViewPortZoomMode = videoViewVM.ViewPortZoomMode;
        DrawingController.DrawingColor = videoViewVM.DrawingColor;
        DrawingController.DrawingThickness = videoViewVM.DrawingThickness;
        DrawingController.DrawingTool = videoViewVM.DrawingTool;

        // Observe position changes
        PositionChanged += videoViewVM.HandleViewPortWindowPositionChanged;
        // Set new window
        _playbackModel.SetSinks(positionTag, [(VideoWithOverlayItemsControl)VideoImageControl]);
        // The enabled state is written straight into the field, so no change notification fires
        // and nothing is written back to the model during construction.
        _enabled = _playbackModel.GetVideoClipEnabled(PositionTag);
    }

    /// <summary>
    ///     Gets/Sets the screen position this session VM is attached to
    /// </summary>
    public Int32 PositionTag { get; }


    /// <summary>
    ///     Sets/gets whether this viewport has been enabled for viewing
    /// </summary>
    public override bool Enabled
    {
        get => base.Enabled;
        set
        {
            // The field is raised first and the model is written on every set, even when the value
            // is unchanged.
            this.RaiseAndSetIfChanged(ref _enabled, value);
            _playbackModel.SetVideoClipEnabled(PositionTag, value);
        }
    }

    public override Double VideoRotateAngle
    {
        get => base.VideoRotateAngle;
        protected set
        {
            // don't rotate if source is already rotated
            if (VideoSource.SettingsCommon.Rotate == (Int32)value) return;

            // When the base constructor assigns VideoSource, it sets this property to the source's
            // own Rotate, so the early return above fires and _repository, not yet assigned at
            // that point, is never reached.
            base.VideoRotateAngle = value;

            // Only video clips are saved; other VideoSource kinds keep the change in their
            // settings object alone.
            if (VideoSource is VideoSourceVideoClip clip)
            {
                clip.SaveVideoClip(_repository);
            }
        }
    }

    public override Boolean IsVideoFlipped
    {
        get => base.IsVideoFlipped;
        set
        {
            // base.IsVideoFlipped reads the source setting, so an equal value skips both the
            // update and the save, including the call made during base construction.
            if (base.IsVideoFlipped == value) return;

            base.IsVideoFlipped = value;
            if (VideoSource is VideoSourceVideoClip clip)
            {
                clip.SaveVideoClip(_repository);
            }

        }
    }

    public override Boolean IsVideoMirrored
    {
        get => base.IsVideoMirrored;
        set
        {
            if (base.IsVideoMirrored == value) return;

            base.IsVideoMirrored = value;
            if (VideoSource is VideoSourceVideoClip clip)
            {
                clip.SaveVideoClip(_repository);
            }
        }
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Unsubscribing here stops position changes from reaching the VideoViewVM after this
            // window is gone.
            PositionChanged -= _videoViewVM.HandleViewPortWindowPositionChanged;

            // De-attach from playback model
            _playbackModel.SetSinks(PositionTag, null);
        }
        finally
        {
            // base.Dispose runs in finally, so the base resources are released even if
            // unsubscribing or detaching throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
