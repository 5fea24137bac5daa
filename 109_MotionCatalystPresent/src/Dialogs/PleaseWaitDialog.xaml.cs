/*
 * Wait window that takes a wait-dialog view model, but Bind and Unbind attach nothing, so the view
 * model's events are not observed here.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class PleaseWaitDialog : CustomWindow, IBindWindow<IPleaseWaitDialogVM>
{
    public PleaseWaitDialog()
    {
        InitializeComponent();
    }

    public void Bind(IPleaseWaitDialogVM newVM)
    {
    }

    public void Unbind(IPleaseWaitDialogVM oldVM)
    {
    }
}
