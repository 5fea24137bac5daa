/*
 * Base view model for one video viewport window: it owns the VideoWithOverlayItemsControl that
 * renders the video source with its drawing overlay, exposes zoom, focus and scale values for
 * binding, and applies rotation, flip and mirror to the source's SettingsCommon. Each transform
 * setter that changes the source writes the setting, rebuilds the source's processing transforms,
 * forces a render of the control and passes the full transform set to the data visuals viewport
 * VM. The transform getters read straight from SettingsCommon, so the source holds the state and
 * the private fields only track it for change notification. IsBusy stays true until the control
 * has a non-zero size.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.WPF.VM;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WPF.Extensions;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using MelraLin.Video.Common;

namespace TelnoRen.ViewModel.Analysis;

public abstract class ViewPortWindowVM : ReactiveObject, IViewPortWindowVM
{
    // -------------------------------------------------------- members
    private Boolean _isVideoFlipped;
    private Boolean _isDisposed = false;
    private DelegateCommand _rotate90DegreesLeftCommand;
    private DelegateCommand _rotate90DegreesRightCommand;
    private Boolean _isVideoMirrored;

    private readonly ReactiveUI.ObservableAsPropertyHelper<Boolean> _isBusyProp;
    public Boolean IsBusy => _isBusyProp.Value;
    private Double _maxContentScale;
    private Double _minContentScale;
    private Boolean _zoomingEnabled;
    private Double _contentZoomFocusY, _contentZoomFocusX;
    private Double _viewPortZoomFocusX, _viewPortZoomFocusY;
    private Double _originalContentHeight;
    private Double _originalContentWidth;

    private readonly DrawControl _drawingControl;

    /// <summary>
    /// Protected so the playback subclass can seed it from its model without raising a change.
    /// </summary>
    protected Boolean _enabled;

    public FrameworkElement VideoImageControl => _videoSink;
    public IDataVisualsViewPortVM DataVisualsViewPortVM { get; }

    private Double _videoRotateAngle;
    private VideoSource _videoSource;
    private VideoZoomModeEnum _viewPortZoomMode;
    /// <summary>
    /// The same object exposed as VideoImageControl; Dispose clears it through VideoSink so
    /// bindings see the change.
    /// </summary>
    protected VideoWithOverlayItemsControl _videoSink;

    protected ViewPortWindowVM(
        VideoSource videoSource,
        GeneralSettings generalSettings,
        ViewPort viewPort,
        DrawControl drawControl,
        IDataVisualsViewPortVM dataVisualsViewPortVM,
        IShaderCompiler shaderCompiler,
        IVideoFrameDistributor videoFrameDistributor)
    {
        // VideoSource must be set before any transform property is read, because the transform
        // getters dereference it; its setter calls the virtual transform setters, so in a derived
        // class the overrides run before the derived constructor body.
        VideoSource = videoSource;
        ViewPort = viewPort;
        _drawingControl = drawControl;
        DataVisualsViewPortVM = dataVisualsViewPortVM;
        VideoSink = new VideoWithOverlayItemsControl(videoFrameDistributor, shaderCompiler, generalSettings.UseDxRendering, (IVideoFilterProcessingStateModel)null,
            drawControl);
        Zoom = new ZoomVM();

        // Emits only after both ActualWidth and ActualHeight have produced a value, and yields
        // true once both are above zero; a control of 0 by 300 still yields false.
        var ready = Observable.CombineLatest(
            VideoImageControl.ToObservable<Double>(FrameworkElement.ActualWidthProperty),
            VideoImageControl.ToObservable<Double>(FrameworkElement.ActualHeightProperty),
            (h, w) => h > 0 && w > 0 );

        // StartWith(false) makes IsBusy true from the first subscription, before layout produces
        // sizes; Select inverts readiness, so IsBusy turns false once the control has a real size.
        _isBusyProp = ready
            .StartWith(false)
            .Select(v => !v)
            .ToProperty(this, vm => vm.IsBusy);

        // The VideoSource assignment above found every value already equal to the source and made
        // no UpdateVideoTransforms call, so the data visuals are seeded here from the stored
        // transforms.
        DataVisualsViewPortVM?.UpdateVideoTransforms(
            videoSource.SettingsCommon.Mirror,
            videoSource.SettingsCommon.Flip,
            videoSource.SettingsCommon.Rotate);
    }

    /// <summary>
    /// Write-only property: assigning the control also raises a change for VideoImageControl, the
    /// public name that bindings use.
    /// </summary>
    private VideoWithOverlayItemsControl VideoSink
    {
        set
        {
            _videoSink = value;

            this.RaisePropertyChanged(nameof(VideoImageControl));
        }
    }

    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Disposing _isBusyProp first ends the size subscriptions on the control before the
            // control itself is disposed.
            _isBusyProp.Dispose();

            _videoSink?.Dispose();
            VideoSink = null;

            ((VideoWithOverlayItemsControl)VideoImageControl)?.Dispose();
            DataVisualsViewPortVM.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public DrawingController DrawingController => _drawingControl.Controller;

    public VideoZoomModeEnum ViewPortZoomMode
    {
        get => _viewPortZoomMode;
        set => this.RaiseAndSetIfChanged(ref _viewPortZoomMode, value);
    }

    /// <summary>
    ///     Sets/gets whether this viewport has been enabled for viewing
    /// </summary>
    public virtual Boolean Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }


    public Double MaxContentScale
    {
        get => _maxContentScale;
        set => this.RaiseAndSetIfChanged(ref _maxContentScale, value);
    }

    public Double MinContentScale
    {
        get => _minContentScale;
        set => this.RaiseAndSetIfChanged(ref _minContentScale, value);
    }

    private void SetMinContentScale()
    {
    }

    public Double ViewPortZoomFocusX
    {
        get => _viewPortZoomFocusX;
        set => this.RaiseAndSetIfChanged(ref _viewPortZoomFocusX, value);
    }

    public Double ViewPortZoomFocusY
    {
        get => _viewPortZoomFocusY;
        set => this.RaiseAndSetIfChanged(ref _viewPortZoomFocusY, value);
    }

    public Double OriginalContentHeight
    {
        get => _originalContentHeight;
        set
        {
            _originalContentHeight = value;
            SetMinContentScale();
        }
    }

    public Double OriginalContentWidth
    {
        get => _originalContentWidth;
        set
        {
            _originalContentWidth = value;
            SetMinContentScale();
        }
    }



    public event System.Action PositionChanged;
    public IZoomVM Zoom { get; }
    public ViewPort ViewPort { get; }

    /// <summary>
    /// PositionChanged handlers, such as the one the playback subclass attaches, run synchronously
    /// on the caller's thread.
    /// </summary>
    public void AlertPositionChanged() => PositionChanged?.Invoke();

    public Boolean ZoomingEnabled
    {
        get => _zoomingEnabled;
        set => this.RaiseAndSetIfChanged(ref _zoomingEnabled, value);
    }

    public Double ContentZoomFocusX
    {
        get => _contentZoomFocusX;
        set => this.RaiseAndSetIfChanged(ref _contentZoomFocusX, value);
    }

    public Double ContentZoomFocusY
    {
        get => _contentZoomFocusY;
        set => this.RaiseAndSetIfChanged(ref _contentZoomFocusY, value);
    }

    public VideoSource VideoSource
    {
        get => _videoSource;
        protected set
        {
            this.RaiseAndSetIfChanged(ref _videoSource, value);
            IsVideoFlipped   = _videoSource.SettingsCommon.Flip;
            IsVideoMirrored  = _videoSource.SettingsCommon.Mirror;
            VideoRotateAngle = _videoSource.SettingsCommon.Rotate;
        }
    }

    /// <summary>
    /// Get/Set the current video rotation angle in degrees.
    /// </summary>
    public virtual Double VideoRotateAngle
    {
        // Each read refreshes the field from the source, so readers always get the source setting;
        // a Rotate of 90 in SettingsCommon reads back as 90.0.
        get => _videoRotateAngle = VideoSource.SettingsCommon.Rotate;
        protected set
        {
            // The change is raised once the source holds the value, so handlers that read the
            // getter at this moment see the new source value.
            if (VideoSource.SettingsCommon.Rotate == (Int32)value)
            {
                this.RaiseAndSetIfChanged(ref _videoRotateAngle, value);
                return;
            }

            // The cast truncates: setting 45.7 stores 45 in the source while the field and the
            // raised value keep 45.7, and the getter then returns 45.
            VideoSource.SettingsCommon.Rotate = (Int32)value;
            this.RaiseAndSetIfChanged(ref _videoRotateAngle, value);
            // Once the source holds the new angle, its processing transforms are rebuilt, the
            // control re-renders, and the data visuals get mirror and flip read from the source
            // together with the new angle.
            VideoSource.UpdateProcessingTransforms();
            _videoSink?.ForceRenderUpdate();
            DataVisualsViewPortVM?.UpdateVideoTransforms(IsVideoMirrored, IsVideoFlipped, value);
        }
    }

    /// <summary>
    /// Get/Set the 'IsVideoFlipped' flag. Set to true if the video has been flipped.
    /// </summary>
    public virtual Boolean IsVideoFlipped
    {
        get => _isVideoFlipped = VideoSource.SettingsCommon.Flip;
        set
        {
            // The field is raised before the comparison, so a change notification can fire even
            // when the source already holds the value, as when the VideoSource setter syncs it.
            this.RaiseAndSetIfChanged(ref _isVideoFlipped, value);

            // only update video source if there is a change and not coming from a constructor initialization
            if (VideoSource.SettingsCommon.Flip == value) return;

            VideoSource.SettingsCommon.Flip = value;
            VideoSource.UpdateProcessingTransforms();
            _videoSink?.ForceRenderUpdate();
            // VideoRotateAngle goes through the getter here, so the data visuals receive the
            // source's current rotation.
            DataVisualsViewPortVM?.UpdateVideoTransforms(IsVideoMirrored, value, VideoRotateAngle);
        }
    }

    /// <summary>
    /// Get/Set the 'IsVideoMirrored' flag. Set to true if the video has been mirrored.
    /// </summary>
    public virtual Boolean IsVideoMirrored
    {
        get => _isVideoMirrored = VideoSource.SettingsCommon.Mirror;
        set
        {
            this.RaiseAndSetIfChanged(ref _isVideoMirrored, value);

            // only update video source if there is a change and not coming from a constructor initialization
            if (VideoSource.SettingsCommon.Mirror == value) return;

            VideoSource.SettingsCommon.Mirror = value;
            VideoSource.UpdateProcessingTransforms();
            _videoSink?.ForceRenderUpdate();
            DataVisualsViewPortVM?.UpdateVideoTransforms(value, IsVideoFlipped, VideoRotateAngle);
        }
    }


    #region Commands
    /// <summary>
    /// Commands are created on first read and cached. Angles are not wrapped: from 0, one left
    /// press gives -90 and five right presses give 450; each press goes through the virtual
    /// VideoRotateAngle setter, so in the playback subclass a clip is also saved.
    /// </summary>
    public DelegateCommand Rotate90DegreesLeftCommand => _rotate90DegreesLeftCommand ??= new DelegateCommand(() =>
    {
        VideoRotateAngle = VideoRotateAngle - 90.0;
    });


    public DelegateCommand Rotate90DegreesRightCommand => _rotate90DegreesRightCommand ??= new DelegateCommand(() =>
    {
        VideoRotateAngle = VideoRotateAngle + 90.0;
    });
    #endregion // Commands
}
