/*
 * Quick email window that listens for the view model's ShowEmailSettings request and answers it by
 * opening a mail settings dialog as a modal child; Unbind detaches that handler.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Localization;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class QuickEmailDialog : CustomWindow, IBindWindow<IQuickEmailVM>
{
    public QuickEmailDialog()
    {
        InitializeComponent();
    }

    public void Bind(IQuickEmailVM newVM)
    {
        newVM.ShowEmailSettings += VMShowMailSettingsDialog;
    }

    public void Unbind(IQuickEmailVM oldVM)
    {
        oldVM.ShowEmailSettings -= VMShowMailSettingsDialog;
    }

    private void VMShowMailSettingsDialog(IMailSettingsVM vm)
    {
        // The using declaration disposes the child window once ShowDialog returns.
        using var window = WindowManager.Instance.CreateChildWindow<MailSettingsDialog, IMailSettingsVM>(this, vm);
        window.ShowDialog();
    }
}
