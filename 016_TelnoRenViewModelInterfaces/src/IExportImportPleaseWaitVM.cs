namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Wait dialog of an export or import session: the dialog starts the work with Start once bound and
/// closes on CloseDialog; the caller disposes the session after the dialog has closed.
/// </summary>
public interface IExportImportPleaseWaitVM : IDialogVM, IDisposable
{
    /// <summary>
    /// Starts the export or import work.
    /// </summary>
    void Start();
}
