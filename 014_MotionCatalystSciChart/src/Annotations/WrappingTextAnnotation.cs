/*
 * Adjusts the coordinates before the base placement so the text stays on its canvas; with no
 * canvas, the coordinates pass through unchanged.
 */
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Model.ChartSeries;

namespace MotionCatalyst.SciChart.Annotations;

public sealed class WrappingTextAnnotation : TextAnnotationForMvvm
{
    protected override void PlaceAnnotation(AnnotationCoordinates coordinates)
    {
        AnnotationCoordinates fixedCoordinates = FixBounds(coordinates, GetCanvas(AnnotationCanvas));

        base.PlaceAnnotation(fixedCoordinates);
    }

    private AnnotationCoordinates FixBounds(AnnotationCoordinates coordinates, IAnnotationCanvas canvas)
    {
        if (canvas == null)
        {
            return coordinates;
        }

        if ((coordinates.X1Coord + ActualWidth) > canvas.ActualWidth)
        {
            // With canvas width 500, annotation width 120 and X1 430, the right edge would reach
            // 550, so X1 becomes 380.
            coordinates.X1Coord = canvas.ActualWidth - ActualWidth;
        }

        // Y1 never ends up below the annotation's own height; for example, Y1 10 with height 30
        // becomes 30.
        if (coordinates.Y1Coord < ActualHeight)
        {
            coordinates.Y1Coord = ActualHeight;
        }

        return coordinates;
    }
}
