// Implementation part of the [Reactive] partial properties of SciChartYAxisVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using ReactiveUI;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;

partial class SciChartYAxisVM
{
    /// <summary>
    /// Setting a value equal to the current one raises nothing, because RaiseAndSetIfChanged
    /// compares with EqualityComparer&lt;T&gt;.Default; the same holds for every property below.
    /// </summary>
    public partial double Zero { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The Percentage properties down to PercentageVisibleRange form one set, and the Absolute
    /// properties below mirror them name for name. Keep the two sets in step when adding a
    /// property.
    /// </summary>
    public partial AutoRange PercentageAutoRange { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsPercentagePlotVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Providers are compared by reference: assigning another instance raises a change, but
    /// mutating the current one does not.
    /// </summary>
    public partial ILabelProvider PercentageLabelProvider { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ITickProvider PercentageTickProvider { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// The limit and the visible range are separate properties, and setting one here does not alter
    /// or clamp the other.
    /// </summary>
    public partial DoubleRange PercentageVisibleRangeLimit { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial DoubleRange PercentageVisibleRange { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Same order and types as the Percentage set above.
    /// </summary>
    public partial AutoRange AbsoluteAutoRange { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsAbsolutePlotVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ILabelProvider AbsoluteLabelProvider { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ITickProvider AbsoluteTickProvider { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial DoubleRange AbsoluteVisibleRangeLimit { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial DoubleRange AbsoluteVisibleRange { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
