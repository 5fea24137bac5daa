/*
 * A tooltip whose text and visibility can both be set.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

public interface IToolTipItemVM
{
    bool IsVisible { get; set; }
    string Text { get; set; }
}
