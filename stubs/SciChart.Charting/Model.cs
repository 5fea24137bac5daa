// Stand-in for SciChart: series and annotation view models, and an XY data series holding its values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Stores the value and raises PropertyChanged when it differs from the old one.</summary>
        protected bool SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// View model of a series; ViewType is the series element made for it. DataSeries holds its points, Stroke/StrokeThickness
    /// its line, ZeroLineY the Y value it is filled or measured from, StyleKey the style of its element.
    /// </summary>
    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        private SciChart.Charting.Model.DataSeries.IDataSeries _dataSeries;
        private bool _isVisible = true;
        private bool _isSelected;
        private double _opacity = 1;
        private System.Windows.Media.Color _stroke;
        private int _strokeThickness = 1;
        private double _zeroLineY;
        private string _styleKey;

        public abstract Type ViewType { get; }

        public SciChart.Charting.Model.DataSeries.IDataSeries DataSeries
        {
            get => _dataSeries;
            set => SetValue(ref _dataSeries, value, nameof(DataSeries));
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetValue(ref _isVisible, value, nameof(IsVisible));
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetValue(ref _isSelected, value, nameof(IsSelected));
        }

        public double Opacity
        {
            get => _opacity;
            set => SetValue(ref _opacity, value, nameof(Opacity));
        }

        public System.Windows.Media.Color Stroke
        {
            get => _stroke;
            set => SetValue(ref _stroke, value, nameof(Stroke));
        }

        public int StrokeThickness
        {
            get => _strokeThickness;
            set => SetValue(ref _strokeThickness, value, nameof(StrokeThickness));
        }

        public double ZeroLineY
        {
            get => _zeroLineY;
            set => SetValue(ref _zeroLineY, value, nameof(ZeroLineY));
        }

        public string StyleKey
        {
            get => _styleKey;
            set => SetValue(ref _styleKey, value, nameof(StyleKey));
        }
    }

    /// <summary>A line series.</summary>
    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public override Type ViewType => typeof(FastLineRenderableSeriesForMvvm);
    }

    /// <summary>A series filled with Fill between its line and ZeroLineY; the stand-in's element draws no fill.</summary>
    public class MountainRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private System.Windows.Media.Brush _fill;

        public System.Windows.Media.Brush Fill
        {
            get => _fill;
            set => SetValue(ref _fill, value, nameof(Fill));
        }

        public override Type ViewType => typeof(FastLineRenderableSeriesForMvvm);
    }

    /// <summary>View model of a text annotation; ViewType is the annotation element made for it.</summary>
    public class TextAnnotationViewModel : BaseAnnotationViewModel
    {
        private string _text;
        private System.Windows.Media.FontFamily _fontFamily;

        public System.Windows.Media.FontFamily FontFamily
        {
            get => _fontFamily;
            set => SetValue(ref _fontFamily, value, nameof(FontFamily));
        }

        public string Text
        {
            get => _text;
            set => SetValue(ref _text, value, nameof(Text));
        }

        public virtual Type ViewType => typeof(TextAnnotationForMvvm);
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>The data of a series: the surface it is shown on (null while none) and its X extent.</summary>
    public interface IDataSeries
    {
        SciChart.Charting.Visuals.ISciChartSurface ParentSurface { get; set; }

        IComparable XMin { get; }

        IComparable XMax { get; }
    }

    /// <summary>X/Y value pairs of one series.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public XyDataSeries()
        {
        }

        public XyDataSeries(TX[] xValues, TY[] yValues)
        {
            Append(xValues, yValues);
        }

        public string SeriesName { get; set; }

        public int Count => _xValues.Count;

        public IList<TX> XValues => _xValues;

        public IList<TY> YValues => _yValues;

        public SciChart.Charting.Visuals.ISciChartSurface ParentSurface { get; set; }

        /// <summary>Smallest X value; default(TX) while the series is empty.</summary>
        public IComparable XMin => _xValues.Count == 0 ? default(TX) : System.Linq.Enumerable.Min(_xValues);

        /// <summary>Largest X value; default(TX) while the series is empty.</summary>
        public IComparable XMax => _xValues.Count == 0 ? default(TX) : System.Linq.Enumerable.Max(_xValues);

        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
        }

        public void Append(IEnumerable<TX> xValues, IEnumerable<TY> yValues)
        {
            var xs = new List<TX>(xValues);
            var ys = new List<TY>(yValues);
            if (xs.Count != ys.Count)
            {
                throw new ArgumentException("X and Y values must have the same count.");
            }

            _xValues.AddRange(xs);
            _yValues.AddRange(ys);
        }
    }
}
