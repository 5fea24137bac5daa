/*
 * Creates one SwingExplorerDesignVM as ExplorerWindow when constructed; the show/hide command
 * always returns null.
 */
namespace TelnoRen.ViewModel.Design;

using TelnoRen.ViewModel.Interfaces;
using System.Windows.Input;

public sealed class AnalysisSessionDesignVM : IAnalysisSessionVM
{
    public AnalysisSessionDesignVM()
    {
        this.ExplorerWindow = new SwingExplorerDesignVM();
    }

    public ISwingExplorerVM ExplorerWindow { get; }

    public ICommand ShowHideExplorerCommand => null;
}
