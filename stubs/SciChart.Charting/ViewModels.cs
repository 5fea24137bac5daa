// Stand-in for SciChart: the view-model side of its MVVM API (series, axis and annotation view models, axis range mode,
// viewport manager, label and tick providers) as graph view models expose them to their chart views.
using System;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>View model of one series of a chart: its data, whether it is shown, selected, and how opaque.</summary>
    public interface IRenderableSeriesViewModel
    {
        SciChart.Charting.Model.DataSeries.IDataSeries DataSeries { get; set; }

        bool IsVisible { get; set; }

        bool IsSelected { get; set; }

        double Opacity { get; set; }
    }

    /// <summary>View model of one axis of a chart: its id (series and annotations name the axis they use), visibility and grid lines.</summary>
    public interface IAxisViewModel
    {
        string Id { get; set; }

        System.Windows.Visibility Visibility { get; set; }

        bool DrawMajorGridLines { get; set; }

        bool DrawMinorGridLines { get; set; }
    }

    /// <summary>View model of one annotation of a chart; StyleKey names the style its view takes, IsHidden hides it.</summary>
    public interface IAnnotationViewModel
    {
        string StyleKey { get; }

        bool IsHidden { get; set; }
    }

    /// <summary>View model of an annotation whose look the application supplies; the anchor points (BaseAnnotationViewModel) say which point of it sits on its coordinates.</summary>
    public class CustomAnnotationViewModel : BaseAnnotationViewModel
    {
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
