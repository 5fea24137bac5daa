// Stand-in for SciChart: chart modifiers as plain WPF elements working on their parent surface's axes and series.
using System.Linq;
using System.Windows;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        public ISciChartSurface ParentSurface { get; set; }

        public IHitTestable ModifierSurface => ParentSurface?.ModifierSurface;

        public AxisCollection XAxes => ParentSurface?.XAxes ?? new AxisCollection();

        public AxisCollection YAxes => ParentSurface?.YAxes ?? new AxisCollection();

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }

        /// <summary>Expresses a point on the parent surface relative to another element.</summary>
        public Point GetPointRelativeTo(Point point, IHitTestable relativeTo)
        {
            if (ParentSurface is UIElement from && relativeTo is UIElement to && from != to)
            {
                return from.TranslatePoint(point, to);
            }

            return point;
        }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public static readonly DependencyProperty XyDirectionProperty = DependencyProperty.Register(
            nameof(XyDirection), typeof(XyDirection), typeof(MouseWheelZoomModifier), new FrameworkPropertyMetadata(XyDirection.XYDirection));

        public static readonly DependencyProperty ActionTypeProperty = DependencyProperty.Register(
            nameof(ActionType), typeof(ActionType), typeof(MouseWheelZoomModifier), new FrameworkPropertyMetadata(ActionType.Zoom));

        public static readonly DependencyProperty GrowFactorProperty = DependencyProperty.Register(
            nameof(GrowFactor), typeof(double), typeof(MouseWheelZoomModifier), new FrameworkPropertyMetadata(0.1));

        public XyDirection XyDirection
        {
            get => (XyDirection)GetValue(XyDirectionProperty);
            set => SetValue(XyDirectionProperty, value);
        }

        /// <summary>
        /// ActionType is stored but never read in this stub, so the wheel always zooms; in
        /// SciChart, ActionType.Pan makes the wheel scroll the range instead.
        /// </summary>
        public ActionType ActionType
        {
            get => (ActionType)GetValue(ActionTypeProperty);
            set => SetValue(ActionTypeProperty, value);
        }

        /// <summary>Share of the visible range added or removed per wheel notch.</summary>
        public double GrowFactor
        {
            get => (double)GetValue(GrowFactorProperty);
            set => SetValue(GrowFactorProperty, value);
        }

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            e.Handled = true;
            // One wheel notch (delta 120) is a step of -1: wheel up zooms in.
            PerformZoom(GetPointRelativeTo(e.MousePoint, ModifierSurface), -e.Delta / 120d);
        }

        /// <summary>
        /// Grows (positive value) or shrinks (negative) the visible range of the axes in XyDirection,
        /// keeping the data under the mouse point in place.
        /// </summary>
        protected virtual void PerformZoom(Point point, double value)
        {
            double factor = 1 + (GrowFactor * value);
            if (factor <= 0)
            {
                return;
            }

            if (XyDirection != XyDirection.YDirection)
            {
                foreach (var axis in XAxes)
                {
                    ZoomAxis(axis, point.X, factor, false);
                }
            }

            if (XyDirection != XyDirection.XDirection)
            {
                foreach (var axis in YAxes)
                {
                    ZoomAxis(axis, point.Y, factor, true);
                }
            }
        }

        private static void ZoomAxis(IAxis axis, double pixel, double factor, bool isVertical)
        {
            if (axis.VisibleRange is not DoubleRange range || !range.IsDefined)
            {
                return;
            }

            double size = axis is FrameworkElement element ? (isVertical ? element.ActualHeight : element.ActualWidth) : 0;
            // Share of the range before the mouse point; the centre when the axis has no size yet.
            double fraction = size > 0 ? pixel / size : 0.5;
            if (isVertical)
            {
                fraction = 1 - fraction;
            }

            double anchor = range.Min + ((range.Max - range.Min) * fraction);
            axis.VisibleRange = new DoubleRange(anchor - ((anchor - range.Min) * factor), anchor + ((range.Max - anchor) * factor));
        }
    }

    /// <summary>
    /// This stub has no mouse handling, so the selection changes only when a subclass calls
    /// PerformSelection; in SciChart, a click hit-tests the series and selects the one under the
    /// mouse.
    /// </summary>
    public class SeriesSelectionModifier : ChartModifierBase
    {
        public static readonly DependencyProperty AllowMultiSelectionProperty = DependencyProperty.Register(
            nameof(AllowMultiSelection), typeof(bool), typeof(SeriesSelectionModifier), new FrameworkPropertyMetadata(false));

        public bool AllowMultiSelection
        {
            get => (bool)GetValue(AllowMultiSelectionProperty);
            set => SetValue(AllowMultiSelectionProperty, value);
        }

        /// <summary>Selects the given series; others are deselected unless multiple selection is allowed.</summary>
        protected virtual void PerformSelection(IRenderableSeries selectedSeries)
        {
            if (selectedSeries == null)
            {
                DeselectAll();
                return;
            }

            if (!AllowMultiSelection && ParentSurface != null)
            {
                foreach (var series in ParentSurface.RenderableSeries.Where(s => s != selectedSeries))
                {
                    series.IsSelected = false;
                }
            }

            selectedSeries.IsSelected = true;
        }

        protected virtual void DeselectAll()
        {
            if (ParentSurface == null)
            {
                return;
            }

            foreach (var series in ParentSurface.RenderableSeries)
            {
                series.IsSelected = false;
            }
        }
    }
}
