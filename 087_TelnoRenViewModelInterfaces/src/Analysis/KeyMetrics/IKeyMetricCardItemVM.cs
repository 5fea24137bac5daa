/*
 * Pairs one key metric with its tooltip for a card; both can be set.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

public interface IKeyMetricCardItemVM
{
    IKeyMetricItemVM Metric { get; set; }
    IToolTipItemVM ToolTip { get; set; }
}
