/*
 * Draws a dashed straight line between two 3D points and brightens it while the mouse is over it.
 * UpdatePath rebuilds the whole point list on every call, so the caller passes the current
 * endpoints each time they move. OnMouseEnter saves the current colour before brightening it, and
 * OnMouseLeave restores that saved colour, so the two are expected to run as a pair in that order.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;

public sealed class DashedLineOfActionVisual3D : LinesVisual3D, IVisual3DTooltip,
    IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
    /// <summary>
    /// Dash, gap and minimum lengths are in the same units as the viewport coordinates passed to
    /// UpdatePath.
    /// </summary>
    private const double DashLength = 0.008;
    private const double GapLength = 0.006;
    /// <summary>
    /// A dash shorter than this is dropped, so a tiny leftover piece at the far end is not drawn.
    /// </summary>
    private const double MinSegmentLength = 0.005;
    private Color _defaultColor = Colors.Orange;
    /// <summary>
    /// Holds the colour from before hovering so OnMouseLeave can put it back.
    /// </summary>
    private Color _originalColor;

    public DashedLineOfActionVisual3D()
    {
        Color = Colors.Orange;
        Thickness = 1.5;
    }

    public string TooltipText => "Line of Action";

    public Color DefaultColor
    {
        get => _defaultColor;
        set => _defaultColor = value;
    }

    public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        _originalColor = Color;
        // Each channel is raised by 60 and capped at 255, so orange (255,165,0) becomes
        // (255,225,60).
        Color = BrightenColor(_originalColor, 60);
    }

    public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        Color = _originalColor;
    }

    private static Color BrightenColor(Color color, int amount)
    {
        return Color.FromArgb(
            color.A,
            (byte)Math.Min(255, color.R + amount),
            (byte)Math.Min(255, color.G + amount),
            (byte)Math.Min(255, color.B + amount));
    }

    /// <summary>
    ///     Updates the dashed line path between two points by generating alternating dash/gap geometry.
    ///     Calls <c>Points.Clear</c> before rebuilding so the line geometry matches the current bar positions.
    /// </summary>
    /// <param name="startPoint">The dashed-line start point in 3D viewport space.</param>
    /// <param name="endPoint">The dashed-line end point in 3D viewport space.</param>
    public void UpdatePath(Point3D startPoint, Point3D endPoint)
    {
        // Points are consumed in pairs, each pair forming one segment, so any old dashes must be
        // removed before new pairs are added.
        Points.Clear();

        var direction = endPoint - startPoint;
        var totalLength = direction.Length;

        // When the endpoints coincide, the line is left empty, because normalizing a zero vector
        // would give NaN.
        if (totalLength < 1e-10)
        {
            return;
        }

        // Vector3D is a struct, so normalizing this copy leaves direction unchanged.
        var unitDirection = direction;
        unitDirection.Normalize();

        var position = 0.0;
        var isDash = true;

        while (position < totalLength)
        {
            if (isDash)
            {
                var segmentStart = startPoint + unitDirection * position;
                // The last dash is clipped at endPoint so that it never runs past the line's end.
                var segmentEnd = position + DashLength <= totalLength
                    ? startPoint + unitDirection * (position + DashLength)
                    : endPoint;

                // For a length of 0.018, the dashes are 0 to 0.008 and then 0.014 to 0.018, and
                // the second is dropped because 0.004 is under 0.005; for a length of 0.02, the
                // second dash is 0.006 long and is kept.
                if ((segmentEnd - segmentStart).Length >= MinSegmentLength)
                {
                    Points.Add(segmentStart);
                    Points.Add(segmentEnd);
                }

                position += DashLength;
            }
            else
            {
                position += GapLength;
            }

            // Dashes and gaps alternate, and the line always begins with a dash at startPoint.
            isDash = !isDash;
        }
    }
}
