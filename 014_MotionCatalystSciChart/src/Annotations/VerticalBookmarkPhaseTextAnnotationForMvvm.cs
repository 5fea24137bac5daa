/*
 * Once the base placement is done, moves the annotation so its vertical center sits on the
 * canvas's bottom edge; with no canvas, the base placement stands.
 */
using SciChart.Charting.Visuals.Annotations;
using System.Windows.Controls;

namespace MotionCatalyst.SciChart.Annotations;

public sealed class VerticalBookmarkPhaseTextAnnotationForMvvm : TextAnnotationForMvvm
{
    protected override void PlaceAnnotation(AnnotationCoordinates coordinates)
    {
        base.PlaceAnnotation(coordinates);
        IAnnotationCanvas? canvas = GetCanvas(AnnotationCanvas);
        if (canvas is null)
        {
            return;
        }
        SetValue(Canvas.TopProperty, canvas.ActualHeight - (ActualHeight / 2));
    }
}
