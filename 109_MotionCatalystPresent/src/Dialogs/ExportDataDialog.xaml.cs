/*
 * A dialog window that builds its layout from XAML and implements the binding interface for its
 * export view model.
 */
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for ExportDataDialog.xaml
/// </summary>
public sealed partial class ExportDataDialog : CustomWindow, IBindWindow<IExportDataDialogVM>
{
    public ExportDataDialog()
    {
        InitializeComponent();
    }

    #region IBindWindow<IExportDataDialogVM> Members
    /// <summary>
    /// The view model is neither stored nor wired up here.
    /// </summary>
    public void Bind(IExportDataDialogVM viewModel)
    {

    }

    public void Unbind(IExportDataDialogVM viewModel)
    {

    }
    #endregion
}
