using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Shown when a mail could not be sent; the view model closes it through CloseDialog.
/// </summary>
public sealed partial class EmailFailedDialog : CustomWindow, IBindWindow<IEmailFailedDialogVM>
{
    public EmailFailedDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The XAML bindings are enough here, so there is nothing to attach or detach.
    /// </summary>
    public void Bind(IEmailFailedDialogVM viewModel)
    {
    }

    public void Unbind(IEmailFailedDialogVM viewModel)
    {
    }
}
