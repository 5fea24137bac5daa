/*
 * Gives a 3D visual one read-only tooltip text.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

public interface IVisual3DTooltip
{
    string TooltipText { get; }
}
