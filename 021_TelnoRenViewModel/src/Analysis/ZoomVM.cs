/*
 * Zoom state for a viewport: a zoom factor bounded to 0.5 through 10, a zoom mode starting at Fit,
 * and a ZoomingEnabled flag, with commands, built on first read and cached, that step the factor
 * or pick a mode.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class ZoomVM : ViewModelBase, IZoomVM
    {
        private VideoZoomModeEnum _viewPortZoomMode;
        private double _zoom;
        private DelegateCommand _zoomInCommand;
        private DelegateCommand _zoomOutCommand;
        private DelegateCommand _zoomFitCommand;
        private DelegateCommand _zoomFillCommand;
        private bool _zoomingEnabled;

        private const double MinZoom = 0.5;
        private const double MaxZoom = 10;

        /// <summary>
        ///     Default constructor
        /// </summary>
        public ZoomVM()
        {
            Zoom = 1.0; // normal zoom
            ViewPortZoomMode = VideoZoomModeEnum.Fit;
        }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                // Every assignment, including the command steps, is bounded here: from 1.0 three
                // ZoomOut presses give about 0.8, 0.6 and then 0.5 instead of 0.4, and at 10
                // ZoomIn leaves it at 10.
                var newValue = MathHelper.Clamp(value, MinZoom, MaxZoom);
                SetValue(ref _zoom, newValue, false);
            }
        }

        public VideoZoomModeEnum ViewPortZoomMode
        {
            get { return _viewPortZoomMode; }
            set { SetValue(ref _viewPortZoomMode, value, false); }
        }

        public DelegateCommand ZoomInCommand
        {
            get
            {
                return _zoomInCommand ??= new DelegateCommand(() =>
                {
                    // The mode switches to Manual before the factor changes, so a viewport in Fit
                    // or Fill leaves that mode as soon as it is stepped.
                    ViewPortZoomMode = VideoZoomModeEnum.Manual;
                    Zoom += 0.2;

                });
            }
        }

        public DelegateCommand ZoomOutCommand
        {
            get
            {
                return _zoomOutCommand ??= new DelegateCommand(() =>
                {
                    ViewPortZoomMode = VideoZoomModeEnum.Manual;
                    Zoom -= 0.2;
                });
            }
        }

        public DelegateCommand ZoomFitCommand
        {
            get
            {
                // Fit and Fill only change the mode and leave the factor as it was, so the next
                // ZoomIn or ZoomOut steps from the last factor.
                return _zoomFitCommand ??= new DelegateCommand(() => ViewPortZoomMode = VideoZoomModeEnum.Fit);
            }
        }

        public DelegateCommand ZoomFillCommand
        {
            get
            {
                return _zoomFillCommand ??=
                    new DelegateCommand(() => ViewPortZoomMode = VideoZoomModeEnum.Fill);
            }
        }

        public Boolean ZoomingEnabled
        {
            get { return _zoomingEnabled; }
            set { SetValue(ref _zoomingEnabled, value, false); }
        }
    }
}
