// Stand-in for SciChart: the axis view models of its MVVM API, holding the axis settings a graph view model chooses
// (range, range limit, auto range, label/tick providers, ticks, grid lines, labels, alignment, style, visibility).
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>Settings shared by every axis view model.</summary>
    public abstract class AxisBaseViewModel : BindableObject, IAxisViewModel
    {
        private string _id;
        private string _axisTitle;
        private bool _isCenterAxis;
        private ILabelProvider _labelProvider;
        private bool _isLabelCullingEnabled;
        private ITickProvider _tickProvider;
        private bool _drawMajorTicks = true;
        private bool _drawMinorTicks = true;
        private int _minorsPerMajor = 5;
        private AutoRange _autoRange = AutoRange.Once;
        private IRange _visibleRange;
        private IRange _visibleRangeLimit;
        private Visibility _visibility = Visibility.Visible;
        private bool _drawLabels = true;
        private bool _drawMajorBands;
        private bool _drawMajorGridLines = true;
        private bool _drawMinorGridLines = true;
        private string _styleKey;
        private AxisAlignment _axisAlignment;
        private Brush _background = new SolidColorBrush(Colors.Transparent);

        public string Id { get => _id; set => SetValue(ref _id, value, nameof(Id)); }

        public string AxisTitle { get => _axisTitle; set => SetValue(ref _axisTitle, value, nameof(AxisTitle)); }

        public bool IsCenterAxis { get => _isCenterAxis; set => SetValue(ref _isCenterAxis, value, nameof(IsCenterAxis)); }

        public ILabelProvider LabelProvider { get => _labelProvider; set => SetValue(ref _labelProvider, value, nameof(LabelProvider)); }

        public bool IsLabelCullingEnabled { get => _isLabelCullingEnabled; set => SetValue(ref _isLabelCullingEnabled, value, nameof(IsLabelCullingEnabled)); }

        public ITickProvider TickProvider { get => _tickProvider; set => SetValue(ref _tickProvider, value, nameof(TickProvider)); }

        public bool DrawMajorTicks { get => _drawMajorTicks; set => SetValue(ref _drawMajorTicks, value, nameof(DrawMajorTicks)); }

        public bool DrawMinorTicks { get => _drawMinorTicks; set => SetValue(ref _drawMinorTicks, value, nameof(DrawMinorTicks)); }

        public int MinorsPerMajor { get => _minorsPerMajor; set => SetValue(ref _minorsPerMajor, value, nameof(MinorsPerMajor)); }

        public AutoRange AutoRange { get => _autoRange; set => SetValue(ref _autoRange, value, nameof(AutoRange)); }

        public IRange VisibleRange { get => _visibleRange; set => SetValue(ref _visibleRange, value, nameof(VisibleRange)); }

        public IRange VisibleRangeLimit { get => _visibleRangeLimit; set => SetValue(ref _visibleRangeLimit, value, nameof(VisibleRangeLimit)); }

        public Visibility Visibility { get => _visibility; set => SetValue(ref _visibility, value, nameof(Visibility)); }

        public bool DrawLabels { get => _drawLabels; set => SetValue(ref _drawLabels, value, nameof(DrawLabels)); }

        public bool DrawMajorBands { get => _drawMajorBands; set => SetValue(ref _drawMajorBands, value, nameof(DrawMajorBands)); }

        public bool DrawMajorGridLines { get => _drawMajorGridLines; set => SetValue(ref _drawMajorGridLines, value, nameof(DrawMajorGridLines)); }

        public bool DrawMinorGridLines { get => _drawMinorGridLines; set => SetValue(ref _drawMinorGridLines, value, nameof(DrawMinorGridLines)); }

        public string StyleKey { get => _styleKey; set => SetValue(ref _styleKey, value, nameof(StyleKey)); }

        public AxisAlignment AxisAlignment { get => _axisAlignment; set => SetValue(ref _axisAlignment, value, nameof(AxisAlignment)); }

        /// <summary>Background brush of the axis (transparent, not frozen, by default).</summary>
        public Brush Background { get => _background; set => SetValue(ref _background, value, nameof(Background)); }
    }

    /// <summary>View model of a numeric axis.</summary>
    public class NumericAxisViewModel : AxisBaseViewModel
    {
    }
}
