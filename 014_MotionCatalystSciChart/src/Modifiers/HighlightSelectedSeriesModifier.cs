/*
 * Series selection modifier that dims every series except the selected ones so the selection
 * stands out, and restores full opacity when all series are deselected. Selection only takes
 * effect when the surface holds more than one series other than FastLineWithRangeRenderableSeries.
 */
using System.Linq;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.RenderableSeries;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.SciChart.RenderableSeries;
using System.Windows;

namespace MotionCatalyst.SciChart.Modifiers;

public sealed class HighlightSelectedSeriesModifier : SeriesSelectionModifier
{
    public static readonly DependencyProperty UnselectedOpacityProperty = For<HighlightSelectedSeriesModifier>.Register(v => v.UnselectedOpacity, 0.5);
    public double UnselectedOpacity
    {
        get { return (double)GetValue(UnselectedOpacityProperty); }
        set { SetValue(UnselectedOpacityProperty, value); }
    }

    protected override void PerformSelection(IRenderableSeries? selectedSeries)
    {
        if (!IsMultipleSeries())
        {
            return;
        }

        base.PerformSelection(selectedSeries);
        ChangeUnselectedSeriesOpacity(selectedSeries);
    }

    protected override void DeselectAll()
    {
        // The base deselection is not called; this method itself clears IsSelected on each series
        // and resets its opacity to 1.
        ResetSeriesOpacity();
    }

    private void ChangeUnselectedSeriesOpacity(IRenderableSeries? selectedSeries)
    {
        foreach (IRenderableSeries? series in ParentSurface.RenderableSeries)
        {
            // Selected series and the newly selected one get opacity 1; all others get
            // UnselectedOpacity, which is 0.5 by default.
            series.Opacity = series.IsSelected || series == selectedSeries ? 1d : UnselectedOpacity;
        }
    }

    private void ResetSeriesOpacity()
    {
        foreach (IRenderableSeries? series in ParentSurface.RenderableSeries)
        {
            series.IsSelected = false;
            series.Opacity = 1d;
        }
    }

    private bool IsMultipleSeries()
    {
        return ParentSurface.RenderableSeries.Count(w => w.GetType() != typeof(FastLineWithRangeRenderableSeries)) > 1;
    }
}
