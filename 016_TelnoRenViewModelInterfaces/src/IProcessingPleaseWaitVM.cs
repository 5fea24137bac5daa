using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// A PleaseWaitVM that can do some work and show progress as it's doing that work.
/// </summary>
public interface IProcessingPleaseWaitVM : IDialogVM, IDisposable
{
    /// <summary>
    /// Used by the program before showing the dialog,
    /// so that events can be subscribed before the Task is
    /// actually started
    /// </summary>
    Task RunAsync();
    /// <summary>
    /// Only takes effect while CanCancel is true.
    /// </summary>
    ICommand CancelCommand { get; }

    bool CanCancel { get; set; }
    
    /// <summary>
    /// Read together with TotalItems to show how far processing has got.
    /// </summary>
    double Progress { get; set; }
    
    string? Message { get; set; }
    
    string? SummaryMessage { get; set; }


    /// <summary>
    /// Subscribe before RunAsync, or the first state changes are missed.
    /// </summary>
    event Action<WaitDialogViewMode>? StateChanged;

    /// <summary>
    /// # of items to process
    /// </summary>
    double TotalItems { get; }

    /// <summary>
    /// When error exists
    /// </summary>
    bool Failed { get; }

    bool IsIndeterminate { get; }

    /// <summary>
    /// Whether or not to show the error report.
    /// </summary>
    bool ShowErrorReport { get; set; }

    /// <summary>
    /// Filled as items fail; ShowErrorReport decides if the list is shown.
    /// </summary>
    ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems { get; }
}
