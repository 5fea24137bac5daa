/*
 * Keeps the state of one video view port window. It binds a video source's flip, mirror and
 * rotation settings to bindable properties, owns the overlay control that renders the source, and
 * stores zoom, scale and focus values for the view. The constructor sets things up in order: it
 * reads the source transforms first, then creates the video control and a ZoomVM, then derives
 * IsBusy from the control's size. Each transform setter writes the new value into the source
 * settings, reapplies the processing transforms, forces a redraw and passes all three transforms
 * to the data visuals view model. Dispose releases the busy subscription, the control and the data
 * visuals once.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using ReactiveUI;
using MotionCatalyst.Settings.Program;
using MelraLin.Collect.Core.Video;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Video.GUI;
using MelraLin.WpfFramework.Controls.Drawing;
using MelraLin.Video.Common;
using MelraLin.Video.Filtering.DirectX;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis
{
    public abstract class ViewPortWindowVM : ReactiveObject, IViewPortWindowVM
    {
        private bool _isVideoFlipped = false;
        /// <summary>
        /// Holds 0 while live and 1 once Dispose has run; it is only changed by the atomic exchange
        /// in Dispose.
        /// </summary>
        private int _disposeState = 0;

        public abstract ICommand OpenQuickConfigCommand { get; }

        private ReactiveCommand<Unit, Unit> _rotate90DegreesLeftCommand;
        private ReactiveCommand<Unit, Unit> _rotate90DegreesRightCommand;
        private bool _isVideoMirrored;
        private double _maxContentScale;
        private double _minContentScale;
        private bool _zoomingEnabled;
        private double _contentZoomFocusY;
        private double _contentZoomFocusX;
        private double _viewPortZoomFocusX;
        private double _viewPortZoomFocusY;

        private double _originalContentHeight;
        private double _originalContentWidth;
        private readonly DrawControl _drawingControl;
        protected bool _enabled;
        private double _videoRotateAngle;
        private VideoSource _videoSource;
        private VideoZoomModeEnum _viewPortZoomMode;
        protected VideoWithOverlayItemsControl _videoSink;
        /// <summary>
        /// Backs IsBusy, which stays true until the video control has a positive width and height.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
        public bool IsBusy => _isBusyProp.Value;
        public FrameworkElement VideoImageControl => _videoSink;
        public IDataVisualsViewPortVM DataVisualsViewPortVM { get; }

        protected ViewPortWindowVM(
            VideoSource videoSource,
            GeneralSettings generalSettings,
            ViewPort viewPort,
            DrawControl drawControl,
            IDataVisualsViewPortVM dataVisualsViewPortVM,
            IShaderCompiler shaderCompiler,
            IVideoFrameDistributor videoFrameDistributor,
            IVideoFilterProcessingStateModel videoFilterProcessingStateModel,
            IToastVM toastVM = null)
        {
            // The source is assigned before the sink and DataVisualsViewPortVM exist. Each
            // transform value the setter passes already matches the source, so the source is not
            // rewritten, and the ?. calls find nothing to update.
            VideoSource = videoSource;
            ViewPort = viewPort;
            _drawingControl = drawControl;
            DataVisualsViewPortVM = dataVisualsViewPortVM;

            // The general settings choose whether the control renders through DirectX. Assigning
            // the sink raises a change for VideoImageControl.
            VideoSink = new VideoWithOverlayItemsControl(videoFrameDistributor, shaderCompiler, generalSettings.UseDxRendering, videoFilterProcessingStateModel, drawControl);
            Zoom = new ZoomVM(toastVM);

            var imageControl = VideoImageControl;
            // The signal emits false at once, then whether the control's current size is positive,
            // then the same test on every SizeChanged event. After the inversion below, IsBusy
            // starts true and turns false once both dimensions exceed zero; a control sized 0 by
            // 480 keeps it true.
            var busySignal = Observable
                .FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                    h => imageControl.SizeChanged += h,
                    h => imageControl.SizeChanged -= h)
                .Select(e => e.EventArgs.NewSize)
                .StartWith(new Size(imageControl.ActualWidth, imageControl.ActualHeight))
                .Select(size => size.Width > 0 && size.Height > 0)
                .StartWith(false);

            _isBusyProp = busySignal
                .Select(v => !v)
                .ToProperty(this, vm => vm.IsBusy, initialValue: false);

            // DataVisualsViewPortVM was still unset when the VideoSource setter ran, so the
            // source's mirror, flip and rotation are pushed to it here.
            if (DataVisualsViewPortVM != null)
                DataVisualsViewPortVM.UpdateVideoTransforms(videoSource.SettingsCommon.Mirror, videoSource.SettingsCommon.Flip, videoSource.SettingsCommon.Rotate);
        }

        private VideoWithOverlayItemsControl VideoSink
        {
            set
            {
                _videoSink = value;
                this.RaisePropertyChanged(nameof(VideoImageControl));
            }
        }

        private bool _isCcmEnabled;
        private bool _canToggleCcm = true;

        public virtual bool IsCcmEnabled
        {
            get { return _isCcmEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isCcmEnabled, value); }
        }

        public bool CanToggleCcm
        {
            get { return _canToggleCcm; }
            protected set { this.RaiseAndSetIfChanged(ref _canToggleCcm, value); }
        }

        public virtual void Dispose()
        {
            // The atomic exchange lets only the first call run the cleanup, even when calls
            // overlap across threads. Later calls return at once.
            if (Interlocked.Exchange(ref _disposeState, 1) == 1)
                return;

            _isBusyProp.Dispose();
            _videoSink?.Dispose();
            // After this, transform changes skip ForceRenderUpdate through their ?. calls, and
            // VideoImageControl returns null.
            _videoSink = null;

            DataVisualsViewPortVM?.Dispose();
        }

        public DrawingController DrawingController => _drawingControl.Controller;
        /// <summary>
        /// This mode is stored apart from Zoom.ViewPortZoomMode; setting one does not change the
        /// other.
        /// </summary>
        public VideoZoomModeEnum ViewPortZoomMode { get { return _viewPortZoomMode; } set { this.RaiseAndSetIfChanged(ref _viewPortZoomMode, value); } }

        public virtual bool Enabled
        {
            get { return _enabled; }
            set { this.RaiseAndSetIfChanged(ref _enabled, value); }
        }

        public double MaxContentScale { get { return _maxContentScale; } set { this.RaiseAndSetIfChanged(ref _maxContentScale, value); } }

        public double MinContentScale { get { return _minContentScale; } set { this.RaiseAndSetIfChanged(ref _minContentScale, value); } }

        private void SetMinContentScale()
        {
        }

        public double ViewPortZoomFocusX { get { return _viewPortZoomFocusX; } set { this.RaiseAndSetIfChanged(ref _viewPortZoomFocusX, value); } }

        public double ViewPortZoomFocusY { get { return _viewPortZoomFocusY; } set { this.RaiseAndSetIfChanged(ref _viewPortZoomFocusY, value); } }

        public double OriginalContentHeight
        {
            get { return _originalContentHeight; }
            set
            {
                _originalContentHeight = value;
                SetMinContentScale();
            }
        }

        public double OriginalContentWidth
        {
            get { return _originalContentWidth; }
            set
            {
                _originalContentWidth = value;
                SetMinContentScale();
            }
        }

        public event Action PositionChanged;
        public event Action<IViewPortWindowVM> ShowQuickConfigDialog;
        protected void RaiseShowQuickConfigDialog() => ShowQuickConfigDialog?.Invoke(this);
        public IZoomVM Zoom { get; }
        public ViewPort ViewPort { get; }

        /// <summary>
        /// Invokes PositionChanged with no arguments and does nothing when no handler is attached.
        /// </summary>
        public void AlertPositionChanged()
        {
            if (PositionChanged != null)
            {
                PositionChanged();
            }
        }

        public bool ZoomingEnabled
        {
            get { return _zoomingEnabled; }
            set { this.RaiseAndSetIfChanged(ref _zoomingEnabled, value); }
        }

        public double ContentZoomFocusX { get { return _contentZoomFocusX; } set { this.RaiseAndSetIfChanged(ref _contentZoomFocusX, value); } }

        public double ContentZoomFocusY { get { return _contentZoomFocusY; } set { this.RaiseAndSetIfChanged(ref _contentZoomFocusY, value); } }

        public VideoSource VideoSource
        {
            get { return _videoSource; }
            protected set
            {
                this.RaiseAndSetIfChanged(ref _videoSource, value);

                // Pushes the new source's transforms through the property setters. Because each
                // value equals what the source holds, the source is not rewritten and only
                // notifications for values that differ from the cached fields fire.
                IsVideoFlipped = _videoSource.SettingsCommon.Flip;
                IsVideoMirrored = _videoSource.SettingsCommon.Mirror;
                VideoRotateAngle = _videoSource.SettingsCommon.Rotate;
            }
        }

        public virtual double VideoRotateAngle
        {
            get
            {
                // The getter reads the source settings each time and refreshes the cached field
                // from them, so the source is the value of record.
                return _videoRotateAngle = VideoSource.SettingsCommon.Rotate;
            }
            protected set
            {
                // The source stores the angle as an int: 45.7 is kept there as 45, while the
                // cached field below receives 45.7.
                if (VideoSource.SettingsCommon.Rotate != (int)value)
                {
                    VideoSource.SettingsCommon.Rotate = (int)value;
                    VideoSource.UpdateProcessingTransforms();
                    _videoSink?.ForceRenderUpdate();

                    // The data visuals get the current mirror and flip together with the new
                    // angle, so overlays follow the rotated video.
                    DataVisualsViewPortVM?.UpdateVideoTransforms(IsVideoMirrored, IsVideoFlipped, value);
                }

                // Raised once the source holds the value, so handlers reading the getter see it.
                this.RaiseAndSetIfChanged(ref _videoRotateAngle, value);
            }
        }

        public virtual bool IsVideoFlipped
        {

            get
            {
                return _isVideoFlipped = VideoSource.SettingsCommon.Flip;
            }

            set
            {
                // Here notification comes first. The source is updated only when its flag differs,
                // followed by the same reapply, redraw and data-visuals update used for rotation.
                this.RaiseAndSetIfChanged(ref _isVideoFlipped, value);

                if (VideoSource.SettingsCommon.Flip != value)
                {
                    VideoSource.SettingsCommon.Flip = value;
                    VideoSource.UpdateProcessingTransforms();
                    _videoSink?.ForceRenderUpdate();

                    DataVisualsViewPortVM?.UpdateVideoTransforms(IsVideoMirrored, value, VideoRotateAngle);
                }
            }
        }

        public virtual bool IsVideoMirrored
        {
            get
            {
                return _isVideoMirrored = VideoSource.SettingsCommon.Mirror;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isVideoMirrored, value);

                // This follows the same sequence as flipping, and passes the new mirror value
                // alongside the current flip and angle.
                if (VideoSource.SettingsCommon.Mirror != value)
                {
                    VideoSource.SettingsCommon.Mirror = value;
                    VideoSource.UpdateProcessingTransforms();
                    _videoSink?.ForceRenderUpdate();

                    DataVisualsViewPortVM?.UpdateVideoTransforms(value, IsVideoFlipped, VideoRotateAngle);
                }
            }
        }


        public ICommand Rotate90DegreesLeftCommand => _rotate90DegreesLeftCommand ??
            (_rotate90DegreesLeftCommand = ReactiveCommand.Create(() =>
                {
                    // Subtracts 90 from the current angle without wrapping, so starting at 0 the
                    // source ends at -90, and a further press gives -180.
                    VideoRotateAngle = VideoRotateAngle - 90;
                }));

        public ICommand Rotate90DegreesRightCommand => _rotate90DegreesRightCommand ??
            (_rotate90DegreesRightCommand = ReactiveCommand.Create(() =>
            {
                // Adds 90 without wrapping; from 270, one press stores 360.
                VideoRotateAngle = VideoRotateAngle + 90;
            }));
    }
}
