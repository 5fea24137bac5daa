using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Shows the state of the mail being sent (IMailVM.VisualState) and opens the failed-mail dialog when the view model asks for
/// it (ShowMailFailedDialog).
/// </summary>
public sealed partial class MailUserControl : UserControl, IBindUserControl<IMailVM>
{
    private IMailVM? _vm;

    public MailUserControl()
    {
        InitializeComponent();

        DataContextChanged += HandleDataContextChanged;

        // A DataContext already present raises no change event, so it is bound here.
        if (DataContext is IMailVM vm)
            Bind(vm);
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IMailVM oldVM)
            Unbind(oldVM);

        if (e.NewValue is IMailVM newVM)
            Bind(newVM);
    }

    public void Bind(IMailVM viewModel)
    {
        _vm = viewModel;
        _vm.ShowMailFailedDialog += HandleShowMailFailedDialog;
    }

    public void Unbind(IMailVM viewModel)
    {
        viewModel.ShowMailFailedDialog -= HandleShowMailFailedDialog;
        if (_vm == viewModel)
            _vm = null;
    }

    /// <summary>
    /// The mail service reports from its own thread: the dialog for the failure just reported is opened on the UI thread.
    /// </summary>
    private void HandleShowMailFailedDialog()
    {
        var emailFailed = _vm?.EmailFailed;
        if (emailFailed is null)
            return;

        _ = Dispatcher.InvokeAsync(() => ShowEmailFailedDialog(emailFailed));
    }

    private void ShowEmailFailedDialog(IEmailFailedDialogVM emailFailed)
    {
        // A view that is no longer in a window (the analysis screen was left) has no owner for the dialog.
        if (Window.GetWindow(this) is null)
            return;

        using var dialog = WindowManager.Instance.CreateChildWindow<EmailFailedDialog, IEmailFailedDialogVM>(this, emailFailed);
        dialog.ShowDialog();
    }
}
