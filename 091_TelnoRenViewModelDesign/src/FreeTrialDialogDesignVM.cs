/*
 * Design-time free-trial dialog with both commands left null. The dialog behaviour comes from
 * ViewModelDialogBase.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class FreeTrialDialogDesignVM : ViewModelDialogBase, IFreeTrialDialogVM
{
    public ICommand? OKCommand => default;
    public ICommand? CancelCommand => default;

    public FreeTrialDialogDesignVM ()
    {
    }
}
