/*
 * Custom panel that places SensorPlateLayoutEntryControl children by their physical rectangles.
 * Both passes build a PlateLayoutCoordinateCalculator from every entry's rectangle and the
 * available or final size, then ask it for each child's width, height and top-left corner. Measure
 * reports the calculator's normalized maximum extent, falling back to the bounding box size in
 * millimeters when that extent is infinite.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Present.Converters;
using TelnoRen.Utilities.Geometry;

namespace MotionCatalyst.Present.UserControls.Menu;

public sealed class SensorPlateLayoutPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        var calclator = new PlateLayoutCoordinateCalculator(
            InternalChildren.OfType<SensorPlateLayoutEntryControl>().Select(v => v.PhysicalRectWithUnits), availableSize);
        // Every child must be an entry control: this foreach casts each child to
        // SensorPlateLayoutEntryControl, and so does the loop in ArrangeOverride.
        foreach (SensorPlateLayoutEntryControl child in InternalChildren)
        {
            var width = calclator.CalculateWidth(child.PhysicalRectWithUnits);
            var height = calclator.CalculateHeight(child.PhysicalRectWithUnits);
            // A NaN width or height from the calculator becomes an infinite constraint, so the
            // child measures to its own content on that axis.
            var newSize = new Size(
                double.IsNaN(width) ? double.PositiveInfinity : width,
                double.IsNaN(height) ? double.PositiveInfinity : height);
            
            child.Measure(newSize);
        }
        
        if (double.IsInfinity(calclator.MaxNormalizedX) || double.IsInfinity(calclator.MaxNormalizedY))
            return new Size(calclator.BoundingBox.Size.Millimeters.X, calclator.BoundingBox.Size.Millimeters.Y);
        return new Size(calclator.MaxNormalizedX, calclator.MaxNormalizedY);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var calclator = new PlateLayoutCoordinateCalculator(
            InternalChildren.OfType<SensorPlateLayoutEntryControl>().Select(v => v.PhysicalRectWithUnits), finalSize);
        foreach (SensorPlateLayoutEntryControl child in InternalChildren)
        {
            var topLeft = calclator.CalculateTopLeft(child.PhysicalRectWithUnits);
            var width = calclator.CalculateWidth(child.PhysicalRectWithUnits);
            var height = calclator.CalculateHeight(child.PhysicalRectWithUnits);

            var newSize = new Size(
                width.Sanitize(), 
                height.Sanitize());

            var x = topLeft.X.Sanitize();
            var y = topLeft.Y.Sanitize();
            
            child.Arrange(new Rect(new Point(x, y), newSize));
        }
        // The base arrange is given the calculator's normalized extent rather than finalSize, and
        // its result is what the panel reports.
        return base.ArrangeOverride(new Size(calclator.MaxNormalizedX, calclator.MaxNormalizedY));
    }
}
