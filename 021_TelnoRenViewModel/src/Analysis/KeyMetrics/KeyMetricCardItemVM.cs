/*
 * Pairs a key metric with its tooltip so they can be shown as one card.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

namespace TelnoRen.ViewModel.Analysis.KeyMetrics;

public sealed class KeyMetricCardItemVM : IKeyMetricCardItemVM
{
    public IKeyMetricItemVM Metric { get; set; }
    public IToolTipItemVM ToolTip { get; set; }
}
