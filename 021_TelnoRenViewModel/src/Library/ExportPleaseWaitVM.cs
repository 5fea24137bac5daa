/*
 * Drives a please-wait dialog for a database export. It relays DatabaseExportWorker events into
 * bindable message, progress and cancel state, and closes the dialog when the worker completes or
 * finishes cancelling. Failures are logged and shown in an error dialog. Failed-item records held
 * in a source list are exposed as a read-only collection that is updated on the UI dispatcher.
 * RunAsync starts the export, and Dispose also asks the worker to cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Library;

public sealed class ExportPleaseWaitVM : ViewModelDialogBase, IProcessingPleaseWaitVM
{
    private readonly DatabaseExportWorker _worker;

    private bool _canCancel;

    private ICommand _cancelCommand;
    private string _message;
    private double _progress;
    private double _totalItems;

    public string SummaryMessage { get; set; }

    public event Action<WaitDialogViewMode> StateChanged;

    public double TotalItems
    {
        get => _totalItems;
        set => SetValue(ref _totalItems, value);
    }

    public bool Failed { get; private set; }

    public bool IsIndeterminate { get; private set; }

    public bool ShowErrorReport { get; set; }

    private readonly SourceList<IImportExportErrorVM> _failedItems = new();
    private readonly ReadOnlyObservableCollection<IImportExportErrorVM> _failedItemsCollection;
    public ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems => _failedItemsCollection;
    private readonly DisposableGroup _cds = new();

    public ExportPleaseWaitVM(DatabaseExportWorker worker, ISchedulers schedulers)
    {
        _worker = worker;

        TotalItems = _worker.NumWorkItems;

        Message = $"Starting export of {TotalItems} of recordings.";

        _worker.ItemStarted += WorkerOnItemStarted;
        _worker.ItemComplete += WorkerOnItemComplete;
        _worker.Failed += WorkerOnFailed;
        // Cancel is enabled only once the worker reports that it has started.
        _worker.Started += delegate { CanCancel = true; };
        _worker.CancelStarted += delegate { Message = "Please wait while cancelling"; };
        _worker.CancelCompleted += Close;
        _worker.Completed += delegate { Close(); };

        // Source-list changes are moved to the UI dispatcher before they reach the bound
        // collection, so the view's collection is modified only on that thread.
        _cds.Add(_failedItems.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _failedItemsCollection)
            .Subscribe());
    }

    private void WorkerOnFailed(Exception error)
    {
        try
        {
            // Rethrowing the received exception lets the catch clauses choose the message by type.
            // An IOException gets a disk-specific text, and any other exception shows its own
            // message.
            throw error;
        }
        catch (IOException ex)
        {
            Log.VM.Error(ex);
            MessageDialog.Current.ShowErrorDialog("Export failed",
                "Export failed. \n\nThere seems to be a problem with the disk you are writing to");
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex);
            MessageDialog.Current.ShowErrorDialog("Export failed",
                "Export failed because: " + ex.Message);
        }
    }

    private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take completedItem, Ratio progress)
    {
        // A fraction of 1.0 or more turns cancel off; earlier completions leave it unchanged.
        if (progress.DecimalFractions >= 1.0)
        {
            CanCancel = false;
        }
    }

    private void WorkerOnItemStarted(int completedItems, int itemCount, Ratio progress)
    {
        // completedItems counts finished takes, so adding one numbers the take now starting. For
        // example, with 2 of 5 done the text reads "Exporting take 3 of 5."
        Message = $"Exporting take {completedItems + 1} of {itemCount}.";
        Progress = progress.DecimalFractions;
    }

    public Task RunAsync()
    {
        return _worker.RunAsync();
    }

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

    public bool CanCancel
    {
        get => _canCancel;
        set => SetValue(ref _canCancel, value);
    }

    public double Progress
    {
        get => _progress;
        set => SetValue(ref _progress, value);
    }

    public string Message
    {
        get => _message;
        set => SetValue(ref _message, value);
    }

    public void Dispose()
    {
        _cds.Dispose();
        _failedItems.Dispose();
        _worker.Cancel();
    }

    private void Cancel()
    {
        _worker.Cancel();
        CanCancel = false;
    }

    private void Close()
    {
        CanCancel = false;
        RaiseCloseDialog();
    }
}
