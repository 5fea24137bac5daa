/*
 * Toolbar view model over the drawing tools: enabled state, cursor, zoom toggle, fit and fill
 * video commands, and read-only visibility flags for the color, line thickness and zoom controls.
 * AddViewPort links a video view to a viewport.
 */
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces;

public interface IToolsVM
{
    IDrawingToolsVM DrawingTools { get; }
    bool IsEnabled { get; set; }
    Cursor Cursor { get; set; }
    void AddViewPort(IVideoViewVM videoViewA, ViewPort viewPort);
    bool IsZoomingEnabled { get; set; }
    ICommand FitVideosCommand { get; }
    ICommand FillVideosCommand { get; }
    bool IsColorVisible { get; }
    bool IsLineThicknessVisible { get; }
    bool IsZoomVisible { get; }
    bool IsZoomAllVisible { get; }
}
