/*
 * Holds the zoom state of a view port: a zoom level kept between 0.5 and 10, a zoom mode, and
 * commands that change either. Views react to the mode's change notifications, which is why the
 * fit and fill commands route a repeated choice through ZoomFree. Subject focus depends on
 * HasMocapData: the command refuses to enter that mode without mocap data.
 * IsSubjectFocusUnavailable is re-raised whenever the mode or that flag actually changes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.Video.GUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class ZoomVM : ReactiveObject, IZoomVM
    {
        private double _zoom;
        private VideoZoomModeEnum _viewPortZoomMode;
        private ReactiveCommand<Unit, Unit> _zoomInCommand;
        private ReactiveCommand<Unit, Unit> _zoomOutCommand;
        private ReactiveCommand<Unit, Unit> _zoomFitCommand;
        private ReactiveCommand<Unit, Unit> _zoomFillCommand;
        private ReactiveCommand<double, Unit> _zoomToLevelCommand;
        private ReactiveCommand<Unit, Unit> _zoomSubjectFocusCommand;
        private bool _zoomingEnabled;
        private Rect? _subjectFocusRect;
        private bool _hasMocapData;

        /// <summary>
        /// These bounds are applied by the Zoom setter to every assignment, including those made by
        /// the commands below.
        /// </summary>
        private static readonly double MinZoom = 0.5;
        private static readonly double MaxZoom = 10.0;
        private readonly IToastVM _toastVM;

        /// <summary>
        /// The toast model is optional; without it, a refused subject focus request shows no
        /// message.
        /// </summary>
        public ZoomVM(IToastVM toastVM = null)
        {
            _toastVM = toastVM;
            // A new instance starts at a zoom of 1 in ZoomFit mode.
            Zoom = 1;
            ViewPortZoomMode = VideoZoomModeEnum.ZoomFit;
        }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                // Out-of-range values are clamped, not rejected: 12 becomes 10 and 0.1 becomes
                // 0.5. A notification fires only if the clamped value differs from the current
                // one.
                var newZoom = MathHelper.Clamp(value, MinZoom, MaxZoom);
                this.RaiseAndSetIfChanged(ref _zoom, newZoom);
            }
        }

        public VideoZoomModeEnum ViewPortZoomMode
        {
            get { return _viewPortZoomMode; }
            set
            {
                // The old mode is kept so that IsSubjectFocusUnavailable, which reads the mode, is
                // raised only on a real change.
                var oldMode = _viewPortZoomMode;
                this.RaiseAndSetIfChanged(ref _viewPortZoomMode, value);
                if (!Equals(oldMode, _viewPortZoomMode))
                    this.RaisePropertyChanged(nameof(IsSubjectFocusUnavailable));
            }
        }

        public ICommand ZoomInCommand => _zoomInCommand ??
            (_zoomInCommand = ReactiveCommand.Create(() => { Zoom += .2; }));

        public ICommand ZoomOutCommand => _zoomOutCommand ??
            (_zoomOutCommand = ReactiveCommand.Create(() => { Zoom = Math.Max(MinZoom, Zoom - .2); }));

        public ICommand ZoomFitCommand => _zoomFitCommand ??
            (_zoomFitCommand = ReactiveCommand.Create(() =>
            {
                // When the mode is already ZoomFit, it briefly switches to ZoomFree so that the final
                // assignment is a real change. That forces listeners to re-fit.
                if (ViewPortZoomMode == VideoZoomModeEnum.ZoomFit)
                    ViewPortZoomMode = VideoZoomModeEnum.ZoomFree;

                ViewPortZoomMode = VideoZoomModeEnum.ZoomFit;
            }));

        public ICommand ZoomFillCommand => _zoomFillCommand ??
            (_zoomFillCommand = ReactiveCommand.Create(() =>
            {
                // This uses the same trick as ZoomFit: switching through ZoomFree makes selecting
                // ZoomFill again raise a change.
                if (ViewPortZoomMode == VideoZoomModeEnum.ZoomFill)
                    ViewPortZoomMode = VideoZoomModeEnum.ZoomFree;

                ViewPortZoomMode = VideoZoomModeEnum.ZoomFill;
            }));

        public ICommand ZoomToLevelCommand => _zoomToLevelCommand ??
            (_zoomToLevelCommand = ReactiveCommand.Create<double>(level => { Zoom = level; }));

        public ICommand ZoomSubjectFocusCommand => _zoomSubjectFocusCommand ??
            (_zoomSubjectFocusCommand = ReactiveCommand.Create(() =>
            {
                // Pressing subject focus while it is active turns it off to ZoomFree. Without mocap
                // data the mode stays as it is and a toast is shown, if a toast model was given.
                if (ViewPortZoomMode == VideoZoomModeEnum.SubjectFocus)
                    ViewPortZoomMode = VideoZoomModeEnum.ZoomFree;
                else if (!HasMocapData)
                {
                    _toastVM?.ShowToast("Subject Focus requires mocap data. This take does not have mocap tracking available.");
                }

                else
                    ViewPortZoomMode = VideoZoomModeEnum.SubjectFocus;
            }));

        public bool ZoomingEnabled
        {

            get { return _zoomingEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _zoomingEnabled, value);
            }
        }

        public Rect? SubjectFocusRect
        {
            get => _subjectFocusRect;
            set => this.RaiseAndSetIfChanged(ref _subjectFocusRect, value);
        }

        public bool HasMocapData
        {
            get => _hasMocapData;
            set
            {
                // Like the mode setter, this compares the old value so the dependent
                // IsSubjectFocusUnavailable notification fires only on a real change.
                var old = _hasMocapData;
                this.RaiseAndSetIfChanged(ref _hasMocapData, value);
                if (!Equals(old, _hasMocapData))
                    this.RaisePropertyChanged(nameof(IsSubjectFocusUnavailable));
            }
        }

        /// <summary>
        /// True only when subject focus is the current mode and there is no mocap data, such as
        /// when HasMocapData turns false while that mode is active. The command itself does not
        /// enter the mode without data.
        /// </summary>
        public bool IsSubjectFocusUnavailable =>
            ViewPortZoomMode == VideoZoomModeEnum.SubjectFocus && !HasMocapData;
    }
}
