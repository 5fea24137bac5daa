// Stand-in for SciChart: chart axes as plain WPF controls holding their visible range.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment
    {
        Default,
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>What a tick provider reads of its axis.</summary>
    public interface IAxisParams
    {
        IRange VisibleRange { get; }
    }

    public interface IAxis : IAxisParams
    {
        new IRange VisibleRange { get; set; }

        /// <summary>When the viewport manager fits the axis range (see DefaultViewportManager.CalculateAutoRange).</summary>
        AutoRange AutoRange { get; set; }

        IRange VisibleRangeLimit { get; set; }

        void AnimateVisibleRangeTo(IRange range, TimeSpan duration);
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(
            nameof(VisibleRangeLimit), typeof(IRange), typeof(AxisBase), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty AxisAlignmentProperty = DependencyProperty.Register(
            nameof(AxisAlignment), typeof(AxisAlignment), typeof(AxisBase), new FrameworkPropertyMetadata(AxisAlignment.Default));

        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register(
            nameof(AutoRange), typeof(AutoRange), typeof(AxisBase), new FrameworkPropertyMetadata(AutoRange.Once));

        public static readonly DependencyProperty IsCenterAxisProperty = DependencyProperty.Register(
            nameof(IsCenterAxis), typeof(bool), typeof(AxisBase), new FrameworkPropertyMetadata(false));

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange VisibleRangeLimit
        {
            get => (IRange)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }

        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        public AxisAlignment AxisAlignment
        {
            get => (AxisAlignment)GetValue(AxisAlignmentProperty);
            set => SetValue(AxisAlignmentProperty, value);
        }

        public bool IsCenterAxis
        {
            get => (bool)GetValue(IsCenterAxisProperty);
            set => SetValue(IsCenterAxisProperty, value);
        }

        /// <summary>The stand-in does not animate: the range is set at once.</summary>
        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration)
        {
            SetCurrentValue(VisibleRangeProperty, range);
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    using SciChart.Charting.Numerics.TickProviders;

    /// <summary>The visible range of an axis before and after a change.</summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange)
        {
            OldVisibleRange = oldVisibleRange;
            NewVisibleRange = newVisibleRange;
        }

        public IRange OldVisibleRange { get; }

        public IRange NewVisibleRange { get; }
    }

    /// <summary>The tick values an axis draws: major ticks (with labels) and minor ticks.</summary>
    public class TickCoordinates
    {
        public TickCoordinates(double[] majorTicks, double[] minorTicks)
        {
            MajorTicks = majorTicks;
            MinorTicks = minorTicks;
        }

        public double[] MajorTicks { get; }

        public double[] MinorTicks { get; }
    }

    /// <summary>
    /// An axis of double values. Each change of VisibleRange calls OnVisibleRangeChanged (which raises VisibleRangeChanged);
    /// CalculateTicks asks the tick provider for the major ticks of the visible range (a NumericTickProvider when the
    /// TickProvider set is none); the stand-in has no minor ticks.
    /// </summary>
    public class NumericAxis : AxisBase
    {
        public static readonly DependencyProperty TickProviderProperty = DependencyProperty.Register(
            nameof(TickProvider), typeof(ITickProvider), typeof(NumericAxis), new FrameworkPropertyMetadata(null));

        static NumericAxis()
        {
            VisibleRangeProperty.OverrideMetadata(typeof(NumericAxis), new FrameworkPropertyMetadata(null,
                (d, e) => ((NumericAxis)d).OnVisibleRangeChanged(new VisibleRangeChangedEventArgs((IRange)e.OldValue, (IRange)e.NewValue))));
        }

        public ITickProvider TickProvider
        {
            get => (ITickProvider)GetValue(TickProviderProperty);
            set => SetValue(TickProviderProperty, value);
        }

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        protected virtual void OnVisibleRangeChanged(VisibleRangeChangedEventArgs args)
        {
            VisibleRangeChanged?.Invoke(this, args);
        }

        protected virtual TickCoordinates CalculateTicks()
        {
            var provider = TickProvider as NumericTickProvider ?? new NumericTickProvider();
            var major = provider.GetMajorTicks(this);
            var majorTicks = new double[major.Count];
            major.CopyTo(majorTicks, 0);
            return new TickCoordinates(majorTicks, Array.Empty<double>());
        }
    }
}
