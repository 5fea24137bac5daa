/*
 * View model whose view type makes the chart create a WrappingTextAnnotation.
 */
using System;
using SciChart.Charting.Model.ChartSeries;

namespace MotionCatalyst.SciChart.Annotations;

public sealed class WrappingTextAnnotationViewModel : TextAnnotationViewModel
{
    public override Type ViewType => typeof(WrappingTextAnnotation);
}
