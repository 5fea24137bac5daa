/*
 * Exposes the swing explorer view model and a command to show or hide it. Nothing else belongs to
 * this contract.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IAnalysisSessionVM
    {
        ISwingExplorerVM ExplorerWindow { get; }
        ICommand ShowHideExplorerCommand { get; }

    }
}
