/*
 * Chart text annotation view model whose only change is to have the chart render it with the
 * vertical bookmark phase annotation view.
 */
using MotionCatalyst.SciChart.Annotations;
using System;
using SciChart.Charting.Model.ChartSeries;

namespace TelnoRen.ViewModel.Analysis
{
	sealed class VerticalBookmarkPhaseTextAnnotationViewModel : TextAnnotationViewModel
	{
		public override Type ViewType { get; } = typeof(VerticalBookmarkPhaseTextAnnotationForMvvm);
	}
}
