/*
 * Gives the designer fixed zoom state: a zoom factor of 1 in fit mode, zooming enabled and no
 * subject focus rectangle. Each zoom command is a DelegateCommand created once per instance around
 * an empty action, so running one changes nothing. HasMocapData starts false, and
 * IsSubjectFocusUnavailable is always false.
 */
using System.Windows;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class ZoomDesignVM : IZoomVM
    {
        public double Zoom { get; set; } = 1;

        public VideoZoomModeEnum ViewPortZoomMode { get; set; } = VideoZoomModeEnum.ZoomFit;

        public ICommand ZoomInCommand { get; } = new DelegateCommand(() => { });

        public ICommand ZoomOutCommand { get; } = new DelegateCommand(() => { });

        public ICommand ZoomFitCommand { get; } = new DelegateCommand(() => { });

        public ICommand ZoomFillCommand { get; } = new DelegateCommand(() => { });

        public bool ZoomingEnabled { get; set; } = true;

        public ICommand ZoomSubjectFocusCommand { get; } = new DelegateCommand(() => { });

        public Rect? SubjectFocusRect { get; set; } = null;

        public bool HasMocapData { get; set; }

        public bool IsSubjectFocusUnavailable => false;
    }
}
