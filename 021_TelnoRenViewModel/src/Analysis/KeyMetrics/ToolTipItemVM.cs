/*
 * Holds a tooltip's text and whether it should be shown.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

namespace TelnoRen.ViewModel.Analysis.KeyMetrics;

public sealed class ToolTipItemVM : IToolTipItemVM
{
    public bool IsVisible { get; set; }

    public string Text { get; set; }
}
