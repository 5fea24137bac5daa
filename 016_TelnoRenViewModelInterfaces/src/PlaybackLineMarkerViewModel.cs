/*
 * A SciChart custom annotation view model whose constructor centres both the vertical and
 * horizontal anchor points, so the marker sits centred on its coordinates.
 */
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.ChartSeries;

namespace TelnoRen.ViewModel.Interfaces
{
    public class PlaybackLineMarkerViewModel : CustomAnnotationViewModel
    {
        public PlaybackLineMarkerViewModel()
        {
            this.VerticalAnchorPoint = VerticalAnchorPoint.Center;
            this.HorizontalAnchorPoint = HorizontalAnchorPoint.Center;
        }

    }
}
