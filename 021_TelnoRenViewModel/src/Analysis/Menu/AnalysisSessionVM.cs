/*
 * Toggles the swing explorer window from a menu: the command reads the explorer's current
 * visibility, inverts it and sends the result as an OpenSwingExplorerWindowMessage through the
 * default messenger, leaving the actual showing or hiding to that message's receiver.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.WPF.VM;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis.Menu
{
    public class AnalysisSessionVM : ViewModelBase, IAnalysisSessionVM
    {
        public AnalysisSessionVM(ISwingExplorerVM explorerWindowVM)        
        {
            ExplorerWindow = explorerWindowVM;
            ShowHideExplorerCommand = new DelegateCommand(ShowHideExplorer);
        }

        #region Commands

        void ShowHideExplorer()
        {
            // IsVisible is read when the command runs, so a visible explorer produces a message
            // carrying false.
            Messenger.Default.Send(new OpenSwingExplorerWindowMessage(!ExplorerWindow.IsVisible));
        }

        #endregion

        #region Properties

        public ISwingExplorerVM ExplorerWindow { get; }

        #endregion

        #region ICommand

        public ICommand ShowHideExplorerCommand { get; }

        #endregion

    }
}
