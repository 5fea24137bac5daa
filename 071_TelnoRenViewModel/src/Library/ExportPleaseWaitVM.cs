/*
 * Runs a please-wait dialog for a database export by turning a DatabaseExportWorker's events into
 * a localized message, a progress fraction and a cancel-enabled flag. The dialog closes when the
 * worker completes or a cancel completes. RunAsync starts the work. The cancel command,
 * application exit and Dispose all route to the worker's Cancel. Worker failures are sorted by
 * exception type into specific error dialogs. A source list of failed items is exposed as a
 * read-only collection that is updated on the UI dispatcher.
 */
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Splat;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Utils.Rx;
using System.Threading.Tasks;
using System.Windows.Input;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Windows;
using TelnoRen.Utilities;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Library;

public sealed class ExportPleaseWaitVM : ViewModelDialogBase, IProcessingPleaseWaitVM
{
    public string SummaryMessage { get; set; }
    private readonly SourceList<IImportExportErrorVM> _failedItems;
    private readonly ReadOnlyObservableCollection<IImportExportErrorVM> _failedItemsCollection;
    private readonly DatabaseExportWorker _worker;
    private readonly DisposableGroup _cds;
    private readonly IMessageDialogService _messageDialogService;

    private bool _canCancel;
    private ICommand _cancelCommand;
    private string _message;
    private double _progress;
    private double _totalItems;

    public event Action<WaitDialogViewMode> StateChanged;

    public double TotalItems
    {
        get => _totalItems;
        set => this.RaiseAndSetIfChanged(ref _totalItems, value);
    }

    public bool Failed { get; private set; }
    public bool IsIndeterminate { get; private set; }
    public bool ShowErrorReport { get; set; }

    public ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems => _failedItemsCollection;

    public ExportPleaseWaitVM(DatabaseExportWorker worker, ISchedulers schedulers, IMessageDialogService messageDialogService,
        IApplicationModel applicationModel)
    {
        _worker = worker;
        _messageDialogService = messageDialogService;
        _failedItems = new SourceList<IImportExportErrorVM>();
        _cds = new DisposableGroup();

        // Read before the start message, so it shows the worker's total before any progress.
        TotalItems = _worker.NumWorkItems;
        UpdateLocalizedStrings();
        // On a culture change, Message is replaced with the starting text in the new language,
        // whatever it showed before.
        Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();

        _worker.ItemStarted += WorkerOnItemStarted;
        _worker.ItemComplete += WorkerOnItemComplete;
        _worker.Failed += WorkerOnFailed;
        // Cancel stays disabled until the worker reports it has started.
        _worker.Started += delegate { CanCancel = true; };
        _worker.CancelStarted += delegate { Message = Loc.Service.GetString("Dialog.Export.Message.Cancelling"); };
        _worker.CancelCompleted += Close;
        _worker.Completed += delegate { Close(); };

        // An export still running when the program exits is cancelled.
        applicationModel.ApplicationExiting += _worker.Cancel;
        // The detach is held as a disposable, so Dispose unhooks the worker from the exit event.
        _cds.Add(Disposable.Create(() => applicationModel.ApplicationExiting -= _worker.Cancel));

        // ObserveOn moves list changes to the UI dispatcher before Bind, so the bound collection
        // is only changed there.
        _cds.Add(_failedItems.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _failedItemsCollection)
            .Subscribe());
    }

    private void UpdateLocalizedStrings()
    {
        // TotalItems is a double and is cast to int for the text, which drops any fraction.
        Message = Loc.Service.GetFormattedString("Dialog.Export.Message.Starting", (int)TotalItems);
    }

    private void WorkerOnFailed(Exception error)
    {
        try
        {
            // Rethrowing lets the catch filters below choose the dialog, and their order decides
            // the choice. A TakeExportFailedException that wraps a disk-full IOException skips the
            // first two clauses and lands in the disk-full one.
            throw error;
        }
        catch (TakeExportFailedException ex) when (ex.InnerException is TakeExportDestinationInUseException)
        {
            Log.VM.Warn(ex, "Export failed: the existing file is in use by another program");
            string title = Loc.Service.GetString("Dialog.Export.Title.Failed");
            string message = Loc.Service.GetString("Error.Message.FileAlreadyInUse");
            _messageDialogService.ShowErrorDialog(title, message);
        }
        catch (TakeExportFailedException ex) when (!IsDiskFull(ex))
        {
            Log.VM.Warn(ex, "Export failed: a recording file could not be read");
            string title = Loc.Service.GetString("Dialog.Export.Title.Failed");
            string message = Loc.Service.GetString("Dialog.Export.Message.SourceFileUnreadable");
            _messageDialogService.ShowErrorDialog(title, message);
        }
        catch (Exception ex) when (IsDiskFull(ex))
        {
            Log.VM.Warn(ex, "Export failed: the destination disk is full");
            string title = Loc.Service.GetString("Dialog.Export.Title.Failed");
            string message = Loc.Service.GetString("Dialog.Export.Message.DiskError");
            _messageDialogService.ShowErrorDialog(title, message);
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex);
            string title = Loc.Service.GetString("Dialog.Export.Title.Failed");
            string message = Loc.Service.GetFormattedString("Dialog.Export.Message.UnknownError", ex.Message);
            _messageDialogService.ShowErrorDialog(title, message);
        }
    }

    private static bool IsDiskFull(Exception error)
    {
        // Unwraps one level, and only for TakeExportFailedException; any other exception is tested
        // as it is.
        Exception fileError = error is TakeExportFailedException ? error.InnerException : error;

        return fileError is IOException ioError && TakeExporter.IsDiskFull(ioError);
    }

    private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take completedItem, UnitsNet.Ratio progress)
    {
        // Once the reported fraction reaches 1, the last item has finished, and cancel is turned
        // off.
        if (progress.DecimalFractions >= 1)
        {
            CanCancel = false;
        }
    }

    private void WorkerOnItemStarted(int completedItems, int itemCount, UnitsNet.Ratio progress)
    {
        // Adds one so the text names the item now running, counted from 1. With 0 of 5 completed,
        // it shows item 1 of 5.
        Message = Loc.Service.GetFormattedString("Dialog.Export.Message.Progress", completedItems + 1, itemCount);
        Progress = progress.DecimalFractions;
    }

    public Task RunAsync()
    {
        return _worker.RunAsync();
    }

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = ReactiveCommand.Create(Cancel));

    public bool CanCancel
    {
        get => _canCancel;
        set => this.RaiseAndSetIfChanged(ref _canCancel, value);
    }

    public double Progress
    {
        get => _progress;
        set => this.RaiseAndSetIfChanged(ref _progress, value);
    }

    public string Message
    {
        get => _message;
        set => this.RaiseAndSetIfChanged(ref _message, value);
    }

    public void Dispose()
    {
        _cds.Dispose();
        _failedItems.Dispose();
        // Disposing the dialog also cancels the export if it is still running.
        _worker.Cancel();
    }

    private void Cancel()
    {
        _worker.Cancel();
        // Cleared at once, so the button cannot be pressed again while the cancel runs.
        CanCancel = false;
    }

    private void Close()
    {
        CanCancel = false;
        RaiseCloseDialog();
    }
}
