/*
 * Runs a long job through RunAsync while exposing progress, messages, cancelling, and a read-only
 * list of failed items for an error report.
 */
using System;
using System.Threading.Tasks;
using MelraLin.WpfFramework.VM;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IProcessingPleaseWaitVM : IDisposable, IDialogVM
    {
        Task RunAsync();
        ICommand CancelCommand { get; }
        bool CanCancel { get; set; }
        double Progress { get; set; }
        string Message { get; set; }
        string SummaryMessage { get; set; }
        /// <summary>
        /// Unlike IPleaseWaitDialogVM, StateChanged is an event here, so several handlers can
        /// subscribe.
        /// </summary>
        event Action<WaitDialogViewMode> StateChanged;
        /// <summary>
        /// A double, like Progress.
        /// </summary>
        double TotalItems { get; }
        bool Failed { get; }
        bool IsIndeterminate { get; }
        bool ShowErrorReport { get; set; }
        ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems { get; }
    }
}
