/*
 * Dialog view model whose cancel command closes the dialog and whose OK command tries to open a
 * fixed free-trial page in the browser, without closing the dialog.
 */
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using BrowserHelper = TelnoRen.Utilities.BrowserHelper;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class FreeTrialDialogVM : ViewModelDialogBase, IFreeTrialDialogVM
    {
        private ICommand _okCommand;
        private ICommand _cancelCommand;


        public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(RaiseCloseDialog);

        public ICommand OKCommand => _okCommand ??=
            ReactiveCommand.Create(() => BrowserHelper.Browser.TryOpenUrl(TryFreeUrl));

        private const string TryFreeUrl = "https://trial.example/free-trial";
    }
}
