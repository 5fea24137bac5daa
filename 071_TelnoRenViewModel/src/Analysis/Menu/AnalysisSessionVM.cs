/*
 * Exposes the swing explorer window model and a command that toggles that window. The command
 * sends a message asking for the window to be shown when hidden or hidden when shown, rather than
 * changing the window directly.
 */
using ReactiveUI;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;

namespace TelnoRen.ViewModel.Analysis.Menu;

public class AnalysisSessionVM : ReactiveObject, IAnalysisSessionVM
{
    public AnalysisSessionVM(ISwingExplorerVM explorerWindowVM)
    {
        ExplorerWindow = explorerWindowVM;
        ShowHideExplorerCommand = ReactiveCommand.Create(ShowHideExplorer);
    }

    void ShowHideExplorer()
    {
        // The requested state is the opposite of IsVisible as read when the command runs.
        Messenger.Default.Send(new OpenSwingExplorerWindowMessage(!ExplorerWindow.IsVisible));
    }


    public ISwingExplorerVM ExplorerWindow { get; }

    public ICommand ShowHideExplorerCommand { get; }
}
