// Stand-in for SciChart: the view-model side of its MVVM API (series, axis and annotation view models, axis range mode,
// viewport manager, label and tick providers) as graph view models expose them to their chart views.
using System;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>View model of one series of a chart.</summary>
    public interface IRenderableSeriesViewModel
    {
    }

    /// <summary>View model of one axis of a chart.</summary>
    public interface IAxisViewModel
    {
    }

    /// <summary>View model of one annotation of a chart.</summary>
    public interface IAnnotationViewModel
    {
    }

    /// <summary>View model of an annotation whose look the application supplies; the anchor points say which point of it sits on its coordinates.</summary>
    public class CustomAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        private SciChart.Charting.Visuals.Annotations.VerticalAnchorPoint _verticalAnchorPoint;
        private SciChart.Charting.Visuals.Annotations.HorizontalAnchorPoint _horizontalAnchorPoint;

        public SciChart.Charting.Visuals.Annotations.VerticalAnchorPoint VerticalAnchorPoint
        {
            get => _verticalAnchorPoint;
            set => SetValue(ref _verticalAnchorPoint, value, nameof(VerticalAnchorPoint));
        }

        public SciChart.Charting.Visuals.Annotations.HorizontalAnchorPoint HorizontalAnchorPoint
        {
            get => _horizontalAnchorPoint;
            set => SetValue(ref _horizontalAnchorPoint, value, nameof(HorizontalAnchorPoint));
        }
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>Which point of an annotation sits on its Y coordinate.</summary>
    public enum VerticalAnchorPoint
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>Which point of an annotation sits on its X coordinate.</summary>
    public enum HorizontalAnchorPoint
    {
        Left,
        Center,
        Right
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>When an axis fits its range to the data: once, or every time the data change.</summary>
    public enum AutoRange
    {
        Once,
        Always
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>Formats the labels of an axis.</summary>
    public interface ILabelProvider
    {
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    /// <summary>Chooses the tick positions of an axis.</summary>
    public interface ITickProvider
    {
    }
}

namespace SciChart.Charting.ViewportManagers
{
    /// <summary>Controls how a chart's visible ranges follow its data.</summary>
    public interface IViewportManager
    {
    }
}

namespace SciChart.Data.Model
{
    /// <summary>A range of time spans on an axis.</summary>
    public class TimeSpanRange : IRange
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public TimeSpan Min { get; set; }

        public TimeSpan Max { get; set; }

        public bool IsDefined => Min <= Max;

        IComparable IRange.Min { get => Min; set => Min = (TimeSpan)value; }

        IComparable IRange.Max { get => Max; set => Max = (TimeSpan)value; }
    }
}
