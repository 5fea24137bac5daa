/*
 * Declares the contracts for 3D motion-capture visuals. The main view model is disposable and
 * exposes a ModelVisual3D for a viewport, with calls to attach or detach mouse-down handling, to
 * clear and to update. Smaller interfaces add a default color, transparency, hover reactions and
 * canvas clicks, and the hover and click calls take the active tool.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface ISkeletonDataVisualsVM : IDisposable
{
    /// <summary>
    /// The visual to be added to the viewport (shoulders, elbow, etc.)
    /// </summary>
    ModelVisual3D Visual { get; }

    /// <summary>
    /// Attaching and detaching are separate calls, so mouse-down handling can be switched on and
    /// off without replacing Visual.
    /// </summary>
    void AttachMouseDownEvents();

    void DetachMouseDownEvents();

    void Clear();
    void UpdateVisuals();
}

public interface IVisual3DDefaultColor
{
    Color DefaultColor { get; set; }
}

/// <summary>
/// Extends IVisual3DDefaultColor, so every transparency renderer also exposes a settable
/// DefaultColor.
/// </summary>
public interface IVisual3DTransparencyRender: IVisual3DDefaultColor
{
    void EnableTransparency(bool isEnabled);
}

/// <summary>
/// Also extends IVisual3DDefaultColor; both hover calls get the viewport's UserControl and the
/// active tool.
/// </summary>
public interface IVisual3DMouseHoverEvents: IVisual3DDefaultColor
{
    void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool);
    void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool);
}

public interface IVisual3DMouseDownCanvasEvent
{
    /// <summary>
    /// hitPoint is a 2D System.Windows.Point, passed together with the Canvas it belongs to.
    /// </summary>
    void OnMouseDown(Point hitPoint, Canvas canvas, MotionCaptureToolsEnum activeTool);
}
