// Stand-in for SciChart: annotations as plain WPF content controls placed on a canvas of the parent surface.
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCanvas
    {
        AboveChart,
        BelowChart,
    }

    public interface IAnnotationCanvas
    {
        double ActualWidth { get; }

        double ActualHeight { get; }
    }

    /// <summary>Pixel coordinates of an annotation on its canvas.</summary>
    public struct AnnotationCoordinates
    {
        public double X1Coord { get; set; }

        public double Y1Coord { get; set; }

        public double X2Coord { get; set; }

        public double Y2Coord { get; set; }
    }

    public abstract class AnnotationBase : ContentControl
    {
        public static readonly DependencyProperty AnnotationCanvasProperty = DependencyProperty.Register(
            nameof(AnnotationCanvas), typeof(AnnotationCanvas), typeof(AnnotationBase), new FrameworkPropertyMetadata(AnnotationCanvas.AboveChart));

        public ISciChartSurface ParentSurface { get; set; }

        public AnnotationCanvas AnnotationCanvas
        {
            get => (AnnotationCanvas)GetValue(AnnotationCanvasProperty);
            set => SetValue(AnnotationCanvasProperty, value);
        }

        /// <summary>The parent surface's canvas of that kind, or null without a parent surface.</summary>
        protected IAnnotationCanvas GetCanvas(AnnotationCanvas annotationCanvas) => ParentSurface?.GetAnnotationCanvas(annotationCanvas);

        /// <summary>Puts the annotation's top-left corner at the first coordinate pair.</summary>
        protected virtual void PlaceAnnotation(AnnotationCoordinates coordinates)
        {
            SetValue(Canvas.LeftProperty, coordinates.X1Coord);
            SetValue(Canvas.TopProperty, coordinates.Y1Coord);
        }
    }

    public class TextAnnotation : AnnotationBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextAnnotation), new FrameworkPropertyMetadata(null, (d, e) => ((TextAnnotation)d).Content = e.NewValue));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>Text annotation made from an annotation view model.</summary>
    public class TextAnnotationForMvvm : TextAnnotation
    {
    }
}
