/*
 * Dialog window that meets the view-model binding contract, but Bind and Unbind are empty, so
 * binding attaches no handlers and unbinding releases nothing.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;

namespace MotionCatalyst.Present.Dialogs.Analysis;

/// <summary>
/// Interaction logic for BodyweightDialog.xaml
/// </summary>
public sealed partial class BodyweightDialog : CustomWindow, IBindWindow<IBodyweightDialogVM>
{
    public BodyweightDialog()
    {
        InitializeComponent();
    }

    public void Bind(IBodyweightDialogVM viewModel)
    {
    }

    public void Unbind(IBodyweightDialogVM viewModel)
    {
    }
}
