using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// A line visual connecting two joints (e.g. joint 1 → joint 2),
/// with tooltip display and removal on left-click via a canvas <see cref="UserControl"/>.
/// </summary>
public sealed class ConnectJointsLineVisual3D : 
    ExtendedLineVisual3D,
    IVisual3DMouseDownCanvasEvent,
    IVisual3DMouseHoverEvents,
    IVisual3DDefaultColor,
    IVisual3DTooltip,
    IVisual3DTransparencyRender
{
    // =========================================================================
    // IVisual3DDefaultColor
    // =========================================================================

    private Color _defaultColor;
    public Color DefaultColor
    {
        get => _defaultColor;
        set
        {
            // Color is set first so the line's own rendering matches; the two cached materials are
            // rebuilt for hover restore and transparency.
            Color = value;
            _defaultColor = value;
            _defaultMaterial = new DiffuseMaterial(new SolidColorBrush(_defaultColor));
            // Half opacity is applied to the brush and not the color, so the color's own alpha
            // stays as it is.
            _defaultTransparentMaterial = new DiffuseMaterial(
                new SolidColorBrush(_defaultColor) { Opacity = 0.5 });
        }
    }

    // =========================================================================
    // Removal tooltip
    // =========================================================================

    /// <summary>
    /// The clicked position along the line as a ratio, 1.00 = Points[1] and 0 = Points[0]
    /// </summary>
    private double _mouseClickDistanceRatio = 0;
    
    private UserControl? _removeTooltip;
    
    /// <summary>
    /// Factory that creates a remove tooltip and returns it together with the action to
    /// bind the remove click handler. This avoids the View layer needing overlay details.
    /// Must be set before use; when it is not set, no tooltip is shown.
    /// </summary>
    public static Func<(UserControl tooltip, Action<EventHandler> bindRemoveClickHandler)>?
        RemoveTooltipFactory { get; set; }

    // =========================================================================
    // Construction
    // =========================================================================

    /// <summary>
    /// Sets the pipe's endpoints, thickness, color and extension length,
    /// storing the joint pair in <see cref="ConnectJoints"/> for removal tracking.
    /// </summary>
    public ConnectJointsLineVisual3D(
        ConnectedJointsStruct connectedJoints,
        Point3D point1,
        Point3D point2,
        float visualScale)
    {
        // The tooltip and click-ratio code index only Points[0] and Points[1], so exactly two
        // points are assumed.
        Points = [point1, point2];
        ConnectJoints = connectedJoints;
        // Line thickness is 4 times the visual scale; UpdateVisualScale must use the same factor.
        Thickness = visualScale * 4f;
        DefaultColor = SkeletonUtil.SkeletonColor.Adapt();
        ExtensionLength = 0.4;
    }

    public void UpdateVisualScale(float visualScale)
    {
        Thickness = visualScale * 4f;
    }
    

    // =========================================================================
    // IVisual3DMouseDownCanvasEvent
    // =========================================================================

    private ConnectedJointsStruct ConnectJoints { get; }

    /// <summary>
    /// Fires when the user requests that this connection be removed.
    /// </summary>
    public event Action<ConnectedJointsStruct>? RemoveConnectedJointsLinesRequested;
    
    /// <summary>
    /// For example, a joint named LeftShoulder is shown as "Left Shoulder".
    /// </summary>
    public string TooltipText => FormatJointName(ConnectJoints.Joint1) + " – " + FormatJointName(ConnectJoints.Joint2);
    
    /// <summary>
    /// Called on left-click. Saves the hit ratio and displays the remove tooltip.
    /// </summary>
    public void OnMouseDown(Point hitPoint, Canvas canvas, MotionCaptureToolsEnum _)
    {
        // The ratio is computed before the tooltip is created, so the Loaded handler places it
        // using this click.
        UpdateClickDistanceRatio(hitPoint);
        
        // Remove existing tooltip if there's at least one open in the canvas
        canvas.Children.Remove(_removeTooltip);

        // Obtain a new tooltip and bind its remove handler
        if (RemoveTooltipFactory == null) return;
        var (tooltip, bindClickHandler) = RemoveTooltipFactory();
        _removeTooltip = tooltip;
        // Every click binds a new handler on a new tooltip, so handlers never pile up on one
        // tooltip.
        bindClickHandler(HandleRemoveLine);
        
        // Put tooltip with new bindings on the canvas
        canvas.Children.Add(_removeTooltip);

        // Position the tooltip once it has been laid out
        _removeTooltip.Loaded += (_, _) => UpdateTooltipPosition();
    }

    /// <summary>
    /// Projects the 3D line onto 2D screen space and finds the user click as a ratio along its length,
    /// clamping the value to the domain [0, 1]. Call on mouse-down under <see cref="OnMouseDown"/>.
    /// </summary>
    /// <param name="hitPoint">The mouse's X, Y pixel coordinates on the input device viewport context</param>
    private void UpdateClickDistanceRatio(Point hitPoint)
    {
        var p1 = Points[0];
        var p2 = Points[1];
        var viewport = Visual3DHelper.GetViewport3D(this);
        if (viewport == null)
        {
            _mouseClickDistanceRatio = 0;
            return;
        }

        // Project 3D line bounds onto 2D screen coordinates: lines have 2 distinct points
        var a = Viewport3DHelper.Point3DtoPoint2D(viewport, p1);
        var b = Viewport3DHelper.Point3DtoPoint2D(viewport, p2);

        // AB
        var lineD = b - a;

        // (AB•AP) / |AB|^2 = T* ratio distance factor, clamped to domain [0, 1]
        var point = hitPoint - a;
        // For Vector, Multiply gives the dot product: a hit halfway along a 100-pixel horizontal
        // line gives 5000 / 10000 = 0.5.
        var dot = Vector.Multiply(point, lineD);
        var lineLengthSquared = lineD.LengthSquared;

        // If both ends project to the same pixel (the line is seen end-on), the division is
        // skipped and the ratio is 0.
        if (lineLengthSquared == 0)
        {
            _mouseClickDistanceRatio = 0;
            return;
        }
        
        var ratio = dot / lineLengthSquared;
        // Clamped to the range 0 to 1, so clicks past an end place the tooltip at that end.
        _mouseClickDistanceRatio = Math.Max(0, Math.Min(1, ratio));
    }

    /// <summary>
    /// Repositions the tooltip to match the latest interpolation derived on the user mouse-down event
    /// in <see cref="OnMouseDown"/>. The tooltip must be placed directly in a Canvas.
    /// </summary>
    private void UpdateTooltipPosition()
    {
        // Positioning depends on Canvas.SetLeft and Canvas.SetTop, so it does nothing unless the
        // tooltip is a direct child of a Canvas.
        if (_removeTooltip is not { Parent: Canvas parent })
            return;
        
        // Get the path start and end (points) where the click happened (ratio),
        // and create an interpolated position on the line as a Point3D
        var start = Points[0];
        var end = Points[1];
        
        // The ratio is found in 2D screen space but applied in 3D; under perspective this can land
        // slightly off the clicked pixel.
        var point3D = new Point3D( 
            start.X + (end.X - start.X) * _mouseClickDistanceRatio,
            start.Y + (end.Y - start.Y) * _mouseClickDistanceRatio,
            start.Z + (end.Z - start.Z) * _mouseClickDistanceRatio
        );
        
        // Now we need to project this interpolated position on the 3D line into 2D,
        // where we can position things relative to the Canvas
        var viewport = Visual3DHelper.GetViewport3D(this);
        if(viewport == null)
            return;
        
        var position = Viewport3DHelper.Point3DtoPoint2D(viewport, point3D);

        // Calculate the canvas's auto-centered origin offset from the viewport
        var viewportOrigin = viewport.PointToScreen(new Point(0, 0));
        var parentOrigin = parent.PointToScreen(new Point(0, 0));
        // Projected points are relative to the viewport, so the canvas's screen offset is added
        // before they are used as canvas coordinates.
        var offset = Point.Subtract(viewportOrigin, parentOrigin);
        
        // Position the tooltip - y axis (vertical) is positive here
        var left = position.X + offset.X - _removeTooltip.ActualWidth / 2; // Horizontally centered
        // Subtracting the full height puts the tooltip's bottom edge on the line.
        var top = position.Y + offset.Y - _removeTooltip.ActualHeight; // Flush with line

        Canvas.SetTop(_removeTooltip, top);
        Canvas.SetLeft(_removeTooltip, left);
    }

    /// <summary>
    /// Lifecycle hook from the base line visual that detects if the model changes to
    /// reposition the tooltip onto the line length, to follow the new path.
    /// </summary>
    protected override void SelectedPointsChanged()
    {
        base.SelectedPointsChanged();
        // Keeps an open tooltip on the same spot along the line when the endpoints change.
        UpdateTooltipPosition();
    }
    
    private void HandleRemoveLine(object? _, EventArgs _2)
    {
        // Tooltip must be in a panel to be removed
        if (_removeTooltip!.Parent is Panel panel)
            panel.Children.Remove(_removeTooltip);
        
        // This visual does not remove itself; a subscriber must take the line out of the scene.
        RemoveConnectedJointsLinesRequested?.Invoke(ConnectJoints);
    }

    // =========================================================================
    // IVisual3DMouseHoverEvents
    // =========================================================================

    /// <summary>Shows the "select" cursor and highlights the tube by brightening it.</summary>
    public void OnMouseEnter(UserControl viewPortUserControl,
        MotionCaptureToolsEnum activeTool)
    {
        // Change cursor to "hand" only in editing mode, and
        // "normal" in viewing mode for the cursor goes the arrow
        if (activeTool != MotionCaptureToolsEnum.None)
            viewPortUserControl.Cursor = Cursors.Hand;

        // Highlight with a brightened, slightly emissive material.
        var brightened = BrightenColor(_defaultColor, 60);
        var highlight = new MaterialGroup();
        highlight.Children.Add(new DiffuseMaterial(new SolidColorBrush(brightened)));
        highlight.Children.Add(new EmissiveMaterial(new SolidColorBrush(
            Color.FromArgb(60, brightened.R, brightened.G, brightened.B))));
        // The hover material does not keep transparency; on leave the opaque default is restored
        // even if transparency was on.
        Model.Material = highlight;
    }

    /// <summary>Restores the default cursor and un-highlights the tube.</summary>
    public void OnMouseLeave(UserControl viewPortUserControl,
        MotionCaptureToolsEnum activeTool)
    {
        if (activeTool != MotionCaptureToolsEnum.None)
            viewPortUserControl.Cursor = Cursors.Arrow;

        // Restore the pre-allocated default material — no new allocation.
        Model.Material = _defaultMaterial;
    }

    private static Color BrightenColor(Color color, int amount) =>
       Color.FromArgb(color.A,
           (byte)Math.Min(255, color.R + amount),
           (byte)Math.Min(255, color.G + amount),
           (byte)Math.Min(255, color.B + amount));
    
    // =========================================================================
    // IVisual3DTooltip
    // =========================================================================

    /// <summary>Splits a joint's enum name into words at each capital letter.</summary>
    private static string FormatJointName(Halpe26Keypoint joint)
    {
        var name = joint.ToString();
        var sb = new StringBuilder();
        foreach (var c in name)
        {
            if (char.IsUpper(c) && sb.Length > 0)
                sb.Append(' ');
            sb.Append(c);
        }
        return sb.ToString();
    }

    // =========================================================================
    // IVisual3DTransparencyRender
    // =========================================================================
    
    private DiffuseMaterial _defaultMaterial = null!;
    private DiffuseMaterial _defaultTransparentMaterial = null!;
    
    public void EnableTransparency(bool isEnabled)
    {
        // Both materials are rebuilt each time DefaultColor is set, so a color change takes effect
        // the next time this is called.
        Model.Material = isEnabled ? _defaultTransparentMaterial : _defaultMaterial;
    }
}
