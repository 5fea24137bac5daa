/*
 * Zoom state for a viewport window: numeric zoom level, zoom mode and an enable flag. Its zoom in,
 * out, fit and fill commands are typed as DelegateCommand rather than ICommand.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Interfaces;

public interface IZoomVM
{
    double Zoom { get; set; }
    VideoZoomModeEnum ViewPortZoomMode { get; set; }
    DelegateCommand ZoomInCommand { get; }
    DelegateCommand ZoomOutCommand { get; }
    DelegateCommand ZoomFitCommand { get; }
    DelegateCommand ZoomFillCommand { get; }
    bool ZoomingEnabled { get; set; }
}
