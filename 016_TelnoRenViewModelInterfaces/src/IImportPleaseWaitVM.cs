namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Import progress dialog that also yields a single final result.
/// </summary>
public interface IImportPleaseWaitVM : IProcessingPleaseWaitVM, IDialogVM, IDisposable
{
    /// <summary>
    /// This will happen once. So, it is returned with the ProcessingPleaseWait control is create,
    /// but the Task cannot be started until after all subscriptions are made.
    /// </summary>
    Task<ImportPleaseWaitResult> Result { get; }
}
