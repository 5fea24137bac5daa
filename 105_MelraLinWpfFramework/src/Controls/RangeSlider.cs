using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Selects a sub-range [RangeStartSelected, RangeStopSelected] of [RangeStart, RangeStop] with two
/// sliders on one track. RangeSelectionChanged is raised whenever either selected end moves.
/// </summary>
public class RangeSlider : ContentControl
{
    public static readonly DependencyProperty RangeStartProperty = For<RangeSlider>.Register(v => v.RangeStart, 0.0, (s, _) => s.CoerceSelection());
    public static readonly DependencyProperty RangeStopProperty = For<RangeSlider>.Register(v => v.RangeStop, 1.0, (s, _) => s.CoerceSelection());
    public static readonly DependencyProperty RangeStartSelectedProperty = For<RangeSlider>.Register(v => v.RangeStartSelected, 0.0, (s, _) => s.OnSelectionChanged());
    public static readonly DependencyProperty RangeStopSelectedProperty = For<RangeSlider>.Register(v => v.RangeStopSelected, 1.0, (s, _) => s.OnSelectionChanged());

    public static readonly RoutedEvent RangeSelectionChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(RangeSelectionChanged), RoutingStrategy.Bubble, typeof(RangeSelectionChangedEventHandler), typeof(RangeSlider));

    private bool _coercing;

    public RangeSlider()
    {
        var track = new Grid();
        track.Children.Add(CreateSlider(RangeStartSelectedProperty));
        track.Children.Add(CreateSlider(RangeStopSelectedProperty));
        Content = track;
    }

    public event RangeSelectionChangedEventHandler RangeSelectionChanged
    {
        add => AddHandler(RangeSelectionChangedEvent, value);
        remove => RemoveHandler(RangeSelectionChangedEvent, value);
    }

    public double RangeStart { get => (double)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }
    public double RangeStop { get => (double)GetValue(RangeStopProperty); set => SetValue(RangeStopProperty, value); }
    public double RangeStartSelected { get => (double)GetValue(RangeStartSelectedProperty); set => SetValue(RangeStartSelectedProperty, value); }
    public double RangeStopSelected { get => (double)GetValue(RangeStopSelectedProperty); set => SetValue(RangeStopSelectedProperty, value); }

    private Slider CreateSlider(DependencyProperty selectedProperty)
    {
        var slider = new Slider();
        slider.SetBinding(RangeBase.MinimumProperty, new Binding(nameof(RangeStart)) { Source = this });
        slider.SetBinding(RangeBase.MaximumProperty, new Binding(nameof(RangeStop)) { Source = this });
        slider.SetBinding(RangeBase.ValueProperty, new Binding(selectedProperty.Name) { Source = this, Mode = BindingMode.TwoWay });
        return slider;
    }

    /// <summary>Keeps RangeStart &lt;= RangeStartSelected &lt;= RangeStopSelected &lt;= RangeStop.</summary>
    private void CoerceSelection()
    {
        if (_coercing) return;
        _coercing = true;
        try
        {
            double start = Math.Clamp(RangeStartSelected, RangeStart, Math.Max(RangeStart, RangeStop));
            double stop = Math.Clamp(RangeStopSelected, start, Math.Max(start, RangeStop));
            if (start != RangeStartSelected) RangeStartSelected = start;
            if (stop != RangeStopSelected) RangeStopSelected = stop;
        }
        finally
        {
            _coercing = false;
        }
    }

    private void OnSelectionChanged()
    {
        CoerceSelection();
        if (!_coercing)
            RaiseEvent(new RangeSelectionChangedEventArgs(this) { RoutedEvent = RangeSelectionChangedEvent });
    }
}
