/*
 * A text annotation view model whose ViewType directs SciChart's MVVM annotation binding to create
 * a VerticalBookmarkPhaseTextAnnotationForMvvm view.
 */
using MotionCatalyst.SciChart.Annotations;
using SciChart.Charting.Model.ChartSeries;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class VerticalBookmarkPhaseTextAnnotationViewModel : TextAnnotationViewModel {
    public override Type ViewType { get; } = typeof(VerticalBookmarkPhaseTextAnnotationForMvvm);
}
