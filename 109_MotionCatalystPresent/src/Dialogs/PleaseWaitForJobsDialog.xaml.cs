/*
 * Waiting-for-jobs window bound through the window manager's bind interface; Bind and Unbind
 * attach nothing, so no view model event reaches this code.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class PleaseWaitForJobsDialog : CustomWindow, IBindWindow<IPleaseWaitForJobsDialogVM>
{
    public PleaseWaitForJobsDialog()
    {
        InitializeComponent();
    }

    public void Bind(IPleaseWaitForJobsDialogVM viewModel)
    {
    }

    public void Unbind(IPleaseWaitForJobsDialogVM viewModel)
    {
    }
}
