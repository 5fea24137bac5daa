// Stand-in for SciChart: the annotation view models of its MVVM API (box, vertical and horizontal line) with the
// coordinates, style key, visibility, layer and anchor points the graph view models set on them.
using System;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// Base of the annotation view models: X1/X2/Y1/Y2 are data values (or 0..1 fractions along an axis that
    /// CoordinateMode makes relative), StyleKey names the style of its view, AnnotationCanvas the layer it is drawn on.
    /// </summary>
    public abstract class BaseAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        private IComparable _x1;
        private IComparable _x2;
        private IComparable _y1;
        private IComparable _y2;
        private string _styleKey;
        private bool _isHidden;
        private AnnotationCanvas _annotationCanvas = AnnotationCanvas.AboveChart;
        private AnnotationCoordinateMode _coordinateMode;
        private VerticalAnchorPoint _verticalAnchorPoint;
        private HorizontalAnchorPoint _horizontalAnchorPoint;

        public IComparable X1
        {
            get => _x1;
            set => SetValue(ref _x1, value, nameof(X1));
        }

        public IComparable X2
        {
            get => _x2;
            set => SetValue(ref _x2, value, nameof(X2));
        }

        public IComparable Y1
        {
            get => _y1;
            set => SetValue(ref _y1, value, nameof(Y1));
        }

        public IComparable Y2
        {
            get => _y2;
            set => SetValue(ref _y2, value, nameof(Y2));
        }

        public string StyleKey
        {
            get => _styleKey;
            set => SetValue(ref _styleKey, value, nameof(StyleKey));
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetValue(ref _isHidden, value, nameof(IsHidden));
        }

        public AnnotationCanvas AnnotationCanvas
        {
            get => _annotationCanvas;
            set => SetValue(ref _annotationCanvas, value, nameof(AnnotationCanvas));
        }

        public AnnotationCoordinateMode CoordinateMode
        {
            get => _coordinateMode;
            set => SetValue(ref _coordinateMode, value, nameof(CoordinateMode));
        }

        public VerticalAnchorPoint VerticalAnchorPoint
        {
            get => _verticalAnchorPoint;
            set => SetValue(ref _verticalAnchorPoint, value, nameof(VerticalAnchorPoint));
        }

        public HorizontalAnchorPoint HorizontalAnchorPoint
        {
            get => _horizontalAnchorPoint;
            set => SetValue(ref _horizontalAnchorPoint, value, nameof(HorizontalAnchorPoint));
        }
    }

    /// <summary>A filled box spanning X1..X2 and Y1..Y2.</summary>
    public class BoxAnnotationViewModel : BaseAnnotationViewModel
    {
    }

    /// <summary>A vertical line at X1; LabelsOrientation is the orientation of its labels.</summary>
    public class VerticalLineAnnotationViewModel : BaseAnnotationViewModel
    {
        private Orientation _labelsOrientation;

        public Orientation LabelsOrientation
        {
            get => _labelsOrientation;
            set => SetValue(ref _labelsOrientation, value, nameof(LabelsOrientation));
        }
    }

    /// <summary>A horizontal line at Y1.</summary>
    public class HorizontalLineAnnotationViewModel : BaseAnnotationViewModel
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>Whether annotation coordinates are data values (Absolute) or, along Y, fractions 0..1 of the chart height (RelativeY).</summary>
    public enum AnnotationCoordinateMode
    {
        Absolute,
        RelativeY
    }
}
