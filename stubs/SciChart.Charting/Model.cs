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

    /// <summary>View model of a series; ViewType is the series element made for it.</summary>
    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        public abstract Type ViewType { get; }
    }

    /// <summary>View model of a text annotation; ViewType is the annotation element made for it.</summary>
    public class TextAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        private string _text;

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
    /// <summary>X/Y value pairs of one series.</summary>
    public class XyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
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
