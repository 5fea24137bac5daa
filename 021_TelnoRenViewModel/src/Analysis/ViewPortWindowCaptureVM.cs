/*
 * Viewport window view model for a live capture source. It builds the base window from the capture
 * device's video source and frame distributor, copies drawing settings from the parent video view,
 * and sends undo and position events back to that view. The video control is registered with the
 * capture source as an encoding sink and as a buffering sink. The buffering sink is then dropped
 * or re-added depending on whether the latest active capture has a replay duration. Dispose
 * reverses these registrations and event hookups, runs the optional dispose action, then disposes
 * the base.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MelraLin.WPF.Controls.Drawing;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewPortWindowCaptureVM : ViewPortWindowVM, IViewPortWindowCaptureVM
{
    private readonly UndoEntryAddedEventHandler _onUndoActionAdded;
    private readonly Action? _disposeAction;
    private readonly VideoViewVM _videoViewVM;
    private bool _isDisposed;

    private readonly IDisposable? _activeCaptureSub;
    private readonly IDisposable? _sinkEncodingReg;
    /// <summary>
    /// Not readonly because the active capture subscription replaces this registration.
    /// </summary>
    private IDisposable? _sinkBufferingReg;

    public ViewPortWindowCaptureVM(
        VideoViewVM videoViewVM,
        IDataVisualsViewPortVM dataVisualsViewPortVM,
        ICaptureModelSourceVideo captureSource,
        IActiveCaptureModel activeCaptureModel,
        GeneralSettings generalSettings,
        ViewPort viewPort,
        DrawControl drawControl,
        UndoEntryAddedEventHandler onUndoActionAdded,
        Action? disposeAction,
        IShaderCompiler shaderCompiler) : base(captureSource.VideoDevice.VideoSource, generalSettings, viewPort,
        drawControl, dataVisualsViewPortVM, shaderCompiler, captureSource.VideoFrameDistributor)
    {
        ArgumentNullException.ThrowIfNull(generalSettings);

        _videoViewVM = videoViewVM ?? throw new ArgumentNullException(nameof(videoViewVM));
        _onUndoActionAdded = onUndoActionAdded ?? throw new ArgumentNullException(nameof(onUndoActionAdded));
        _disposeAction = disposeAction;

        CaptureSource = captureSource ?? throw new ArgumentNullException(nameof(captureSource));
        // These values are copied once at construction and are not subscribed to here.
        ViewPortZoomMode = videoViewVM.ViewPortZoomMode;
        DrawingController.DrawingColor = videoViewVM.DrawingColor;
        DrawingController.DrawingThickness = videoViewVM.DrawingThickness;
        DrawingController.DrawingTool = videoViewVM.DrawingTool;
        DrawingController.UndoEntryAdded += _onUndoActionAdded;
        PositionChanged += videoViewVM.HandleViewPortWindowPositionChanged;

        _sinkEncodingReg = CaptureSource.AddVideoSinkEncoding((VideoWithOverlayItemsControl)VideoImageControl);
        _sinkBufferingReg = CaptureSource.AddVideoSinkBuffering((VideoWithOverlayItemsControl)VideoImageControl);

        // Follows the replay duration of the latest active capture and falls back to zero when
        // there is no capture, take model or replay player.
        _activeCaptureSub = activeCaptureModel.LatestActiveCapture
            .Select(v => v?.TakeGatherModel?.ReplayPlayer?.PlaybackService.Duration ?? Observable.Return(TimeSpan.Zero))
            .Switch()
            .Subscribe(v =>
            {
                // A positive duration means a replay exists, so the buffering sink is dropped. A
                // zero duration re-adds it only when video replay is enabled, and any earlier
                // registration is disposed first so two are never active.
                if (v > TimeSpan.Zero)
                {
                    _sinkBufferingReg?.Dispose();
                }
                else
                {
                    if (generalSettings.UseVideoReplay)
                    {
                        _sinkBufferingReg?.Dispose();
                        _sinkBufferingReg = CaptureSource.AddVideoSinkBuffering((VideoWithOverlayItemsControl)VideoImageControl);
                    }
                }
            });
    }

    public ICaptureModelSourceVideo CaptureSource { get; }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _sinkEncodingReg?.Dispose();
            _sinkBufferingReg?.Dispose();
            _activeCaptureSub?.Dispose();
            DrawingController.UndoEntryAdded -= _onUndoActionAdded;
            PositionChanged -= _videoViewVM.HandleViewPortWindowPositionChanged;
            _disposeAction?.Invoke();
        }
        finally
        {
            // Runs in finally so the base window is released even if a cleanup step above throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
