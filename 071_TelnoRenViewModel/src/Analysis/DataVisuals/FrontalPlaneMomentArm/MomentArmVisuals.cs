namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;

using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Visual line of the moment arm, from the center of mass to the projection point
/// </summary>
public sealed class MomentArmLineVisual3D : LinesVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
    public MomentArmLineVisual3D()
    {
        this.Color = Colors.Orange;
        this.Thickness = 1.5;
    }

    private Color _originalColor;
    private Color _defaultColor = Colors.Orange;

    public string TooltipText => "Moment Arm";

    public Color DefaultColor
    {
        get => _defaultColor;
        set => _defaultColor = value;
    }

    public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        // Remembers the current colour, not DefaultColor, so leaving restores whatever colour was
        // set before the hover, including one changed from outside.
        _originalColor = Color;
        Color = BrightenColor(_originalColor, 60);
    }

    public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        Color = _originalColor;
    }

    /// <summary>
    /// Adds the same amount to each of R, G and B and clamps at 255, so (200, 100, 0) plus 60 gives
    /// (255, 160, 60) and alpha is kept.
    /// </summary>
    private static Color BrightenColor(Color color, int amount)
    {
        return Color.FromArgb(
            color.A,
            (byte)Math.Min(255, color.R + amount),
            (byte)Math.Min(255, color.G + amount),
            (byte)Math.Min(255, color.B + amount));
    }

    /// <summary>
    /// Update the visual path for the moment arm line
    /// </summary>
    public void UpdatePath(Point3D startPoint, Point3D endPoint)
    {
        // The line always holds exactly two points, one segment from start to end, and any
        // previous segment is dropped first.
        Points.Clear();
        Points.Add(startPoint);
        Points.Add(endPoint);
    }
}

/// <summary>
/// Container for all moment arm visual elements
/// </summary>
public sealed class MomentArmVisualGroup
{
    public DashedLineOfActionVisual3D LineOfAction { get; }
    public MomentArmLineVisual3D MomentArmLine { get; }
    public MomentArmDistanceLabel DistanceLabel { get; }
    public ModelVisual3D Container { get; }

    public MomentArmVisualGroup()
    {
        LineOfAction = new DashedLineOfActionVisual3D();
        MomentArmLine = new MomentArmLineVisual3D();
        DistanceLabel = new MomentArmDistanceLabel();

        Container = new ModelVisual3D();
        Container.Children.Add(LineOfAction);
        Container.Children.Add(MomentArmLine);
        Container.Children.Add(DistanceLabel);
    }

    public void UpdateFromCalculation(MomentArm3DCalculationResult result)
    {
        // A null result clears both lines and parks the label instead of leaving the last frame's
        // overlay on screen.
        if (result == null)
        {
            HideAll();
            return;
        }

        // All three helpers return Empty or the origin on null, but null has already been handled
        // above, so only real results reach them.
        var lineVisual = MomentArmVisualizationHelper.CalculateLineOfActionVisual(result);
        var momentVisual = MomentArmVisualizationHelper.CalculateMomentArmLineVisual(result);
        var labelPos = MomentArmVisualizationHelper.CalculateLabelPosition(result);

        // Update visual elements
        LineOfAction.UpdatePath(lineVisual.StartPoint, lineVisual.EndPoint);
        MomentArmLine.UpdatePath(momentVisual.ComPoint, momentVisual.ProjectionPoint);
        DistanceLabel.UpdateDistance(
            result.SignedMomentArmDistance,
            MomentArmVisualizationHelper.ConvertToWpfPoint3D(labelPos),
            result.IsPositiveTorqueSide);
    }

    /// <summary>
    /// The label is moved out of view rather than removed, so it stays in Container and the next
    /// update can reuse it.
    /// </summary>
    public void HideAll()
    {
        // Clear the lines and move the label far off-screen
        var farAway = new Point3D(-10000, -10000, -10000);

        LineOfAction.Points.Clear();
        MomentArmLine.Points.Clear();
        DistanceLabel.UpdateDistance(UnitsNet.Length.Zero, farAway, true);
    }
}

/// <summary>
/// Helper class for converting moment arm calculations to visual data.
/// </summary>
public static class MomentArmVisualizationHelper
{
    /// <summary>
    /// Converts internal Point3D to WPF Point3D for rendering.
    /// </summary>
    public static Point3D ConvertToWpfPoint3D(MelraLin.MotionCatalyst.DomainModel.Types.Point3D point)
        => new Point3D(point.X, point.Y, point.Z);

    /// <summary>
    /// Calculates the visual data for the extended line of action.
    /// Uses internal Point3D type and converts to WPF for rendering.
    /// </summary>
    public static LineOfActionVisualData CalculateLineOfActionVisual(MomentArm3DCalculationResult result)
    {
        if (result == null)
            return LineOfActionVisualData.Empty;

        // The end of the original force vector is both the start of the drawn line and the point
        // the force direction is measured to.
        var forceStart = ConvertToWpfPoint3D(result.OriginalForceVectorEnd);
        var projectionPoint = ConvertToWpfPoint3D(result.PerpendicularProjectionPoint);
        var comPoint = ConvertToWpfPoint3D(result.CenterOfMassPosition);

        // Calculate the moment arm length
        var momentArmLength = (projectionPoint - comPoint).Length;

        // The extended line of action shows how the force is projected
        var lineOfActionStart = ConvertToWpfPoint3D(result.LineOfActionStart);
        var lineOfActionEnd = forceStart;

        // Direction of the force along the line of action
        var forceDir = new Vector3D(
            lineOfActionEnd.X - lineOfActionStart.X,
            lineOfActionEnd.Y - lineOfActionStart.Y,
            lineOfActionEnd.Z - lineOfActionStart.Z
        );
        // If LineOfActionStart equals OriginalForceVectorEnd the vector is zero and Normalize
        // leaves NaN components, which carry into extendedEnd.
        forceDir.Normalize();

        Point3D extendedEnd;
        if (result.RequiresExtension)
        {
            // Extend from perpendicular projection point to show the force extends from there
            var extensionLength = Math.Max(momentArmLength * 2, 0.03);
            // This branch starts the extension at the projection point, so the dashed line reaches
            // past where the moment arm meets it.
            extendedEnd = projectionPoint + forceDir * extensionLength;
        }
        else
        {
            var extensionLength = Math.Max(momentArmLength * 2, 0.03);
            extendedEnd = forceStart + forceDir * extensionLength;
        }

        return new LineOfActionVisualData(
            StartPoint: forceStart,
            EndPoint: extendedEnd,
            ForceDirection: forceDir,
            MomentArmLength: momentArmLength
        );
    }

    /// <summary>
    /// Calculates visual data for the moment arm line (from COM to projection).
    /// Uses internal Point3D type and converts to WPF for rendering.
    /// </summary>
    public static MomentArmLineVisualData CalculateMomentArmLineVisual(MomentArm3DCalculationResult result)
    {
        if (result == null)
            return MomentArmLineVisualData.Empty;

        var comPoint = ConvertToWpfPoint3D(result.CenterOfMassPosition);
        var projectionPoint = ConvertToWpfPoint3D(result.PerpendicularProjectionPoint);

        return new MomentArmLineVisualData(
            ComPoint: comPoint,
            ProjectionPoint: projectionPoint
        );
    }

    /// <summary>
    /// Calculates the optimal position for the distance label.
    /// Returns internal Point3D type for the calculation result types.
    /// </summary>
    public static MelraLin.MotionCatalyst.DomainModel.Types.Point3D CalculateLabelPosition(MomentArm3DCalculationResult result)
    {
        if (result == null)
            return new MelraLin.MotionCatalyst.DomainModel.Types.Point3D(0, 0, 0);

        var projectionPoint = result.PerpendicularProjectionPoint;
        var comPoint = result.CenterOfMassPosition;

        // Position label offset from the projection point, away from the center of mass
        var momentArmDir = new MelraLin.MotionCatalyst.DomainModel.Types.Vector3D(
            projectionPoint.X - comPoint.X,
            projectionPoint.Y - comPoint.Y,
            projectionPoint.Z - comPoint.Z
        );

        // When the centre of mass lies on the line of action, no direction exists, so the label is
        // pushed 0.03 along X instead.
        if (momentArmDir.Length < 1e-6)
        {
            // Fallback: offset along X
            // The domain Point3D is immutable: the copy gets only X changed.
            var fallbackPoint = projectionPoint with { X = projectionPoint.X + 0.03 };
            return fallbackPoint;
        }

        momentArmDir = momentArmDir.Normalized();

        // Offset for the label
        var labelOffset = 0.075;

        // Only the sign of each component is used, so the label moves 0.075 along X and Z each, no
        // matter how long the arm is. Y is kept, and a zero component adds no offset.
        var finalLabelPoint = new MelraLin.MotionCatalyst.DomainModel.Types.Point3D(
            projectionPoint.X + Math.Sign(momentArmDir.X) * labelOffset,
            projectionPoint.Y,
            projectionPoint.Z + Math.Sign(momentArmDir.Z) * labelOffset
        );

        return finalLabelPoint;
    }
}

/// <summary>
/// Visual data for the extended line of action.
/// </summary>
public readonly record struct LineOfActionVisualData(
    Point3D StartPoint,
    Point3D EndPoint,
    Vector3D ForceDirection,
    double MomentArmLength)
{
    public static readonly LineOfActionVisualData Empty = new(
        StartPoint: new Point3D(0, 0, 0),
        EndPoint: new Point3D(0, 0, 0),
        ForceDirection: new Vector3D(0, 0, 0),
        MomentArmLength: 0
    );

    /// <summary>
    /// Gets a value indicating whether this data is empty/uninitialized.
    /// </summary>
    public bool IsEmpty => MomentArmLength <= 0;
}

/// <summary>
/// Visual data for the moment arm line (from COM to projection).
/// </summary>
public readonly record struct MomentArmLineVisualData(
    Point3D ComPoint,
    Point3D ProjectionPoint)
{
    public static readonly MomentArmLineVisualData Empty = new(
        ComPoint: new Point3D(0, 0, 0),
        ProjectionPoint: new Point3D(0, 0, 0)
    );

    /// <summary>
    /// Gets a value indicating whether this data is empty/uninitialized.
    /// </summary>
    public bool IsEmpty => ComPoint.Equals(ProjectionPoint);
}
