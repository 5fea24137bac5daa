/*
 * Drives the progress dialog for a database import by listening to an IDatabaseImportWorker and
 * turning its events into bindable Progress, Message, CanCancel and failed-item state. The
 * constructor attaches every handler and initializes the worker if needed, so TotalItems can be
 * known before RunAsync starts the run. Failures collect in a SourceList that is mirrored onto the
 * UI dispatcher for binding. On completion the dialog closes if nothing failed, or switches to a
 * summary view otherwise; in both cases Result then yields the imported take ids and the failed
 * file names.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.VM;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MelraLin.Utils.Rx;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using UnitsNet;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// "Please Wait" for import.
    /// </summary>
    public sealed class ImportPleaseWaitVM : ViewModelDialogBase, IImportPleaseWaitVM
    {
        private readonly SourceList<IImportExportErrorVM> _failedItems = new();
        private readonly IDatabaseImportWorker _worker;

        private bool _canCancel;
        private ICommand? _cancelCommand;
        private string? _message;
        private double _progress;
        private double _totalItems;
        /// <summary>
        /// Last count reported by ItemStarted; it is the base that WorkerOnItemProgressChanged adds
        /// the current item's fraction to.
        /// </summary>
        private int _completedItemCount;
        private bool _showErrorReport;
        private string? _summaryMessage;
        private readonly DisposableGroup _cds = new();
        /// <summary>
        /// Set only in WorkerOnCompleted; Result exposes its task so callers can await the import
        /// outcome.
        /// </summary>
        private readonly TaskCompletionSource<ImportPleaseWaitResult> _resultTcs = new();
        public bool IsIndeterminate { get; set; }
        /// <summary>
        /// Set by WorkerOnNotifyError and WorkerOnFailed and never reset.
        /// </summary>
        public bool Failed { get; private set; }
        public string? SummaryMessage
        {
            get => _summaryMessage;
            set => this.RaiseAndSetIfChanged(ref _summaryMessage, value);
        }
        /// <summary>
        /// Tells the view to show Status while running and Summary when some items failed.
        /// </summary>
        public event Action<WaitDialogViewMode>? StateChanged;
        public double TotalItems
        {
            get => _totalItems;
            private set => this.RaiseAndSetIfChanged(ref _totalItems, value);
        }
        /// <summary>
        /// Shared by the worker's NotifyError event and WorkerOnFailed: it marks the import as
        /// failed and sends an error dialog through the global messenger.
        /// </summary>
        private void WorkerOnNotifyError(string errorMessage)
        {
            Failed = true;

            string title = Loc.Service.GetString("Dialog.Import.Title.Error");
            Messenger.Default.Send(new TelnoRenDialogMessage(title, errorMessage, MessageBoxButton.OK, MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Error));
        }
        private readonly ReadOnlyObservableCollection<IImportExportErrorVM> _failedItemsCollection;

        private bool _isDisposed;

        public ImportPleaseWaitVM(
            IDatabaseImportWorker worker,
            ISchedulers schedulers)
        {
            _worker = worker;

            _worker.ItemProgressChanged += WorkerOnItemProgressChanged;
            _worker.ItemStarted += WorkerOnItemStarted;
            _worker.ItemComplete += WorkerOnItemComplete;
            _worker.NotifyError += WorkerOnNotifyError;
            _worker.Initialized += WorkerOnInitialized;
            _worker.Failed += WorkerOnFailed;
            _worker.ItemFailed += WorkerOnItemFailed;

            // Cancelling is offered only once the worker reports it has started;
            // WorkerOnItemComplete and Cancel turn it off again.
            _worker.Started += (_, _) => CanCancel = true;

            _worker.CancelStarted += () => Message = Loc.Service.GetString("Dialog.Import.Message.Cancelling");
            // On cancel completion the dialog closes directly, separately from the Completed path.
            _worker.CancelCompleted += RaiseCloseDialog;

            _worker.Completed += WorkerOnCompleted;
            // Changes are observed on the UI dispatcher, so the bound FailedItems collection is
            // updated there whichever thread raised ItemFailed; the subscription is held in _cds
            // and ends on Dispose.
            _cds.Add(_failedItems.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _failedItemsCollection)
                .Subscribe());

            // Handlers are attached above first, so an Initialized event raised during this call
            // reaches WorkerOnInitialized.
            if (!_worker.IsInitialized)
            {
                _worker.Initialize();
            }

            // Set initial localized strings
            UpdateLocalizedStrings();

            // Handle language changes
            Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();
        }

        /// <summary>
        /// Runs again on every culture change, so it also replaces any progress or cancelling text
        /// currently shown.
        /// </summary>
        private void UpdateLocalizedStrings()
        {
            Message = Loc.Service.GetString("Dialog.Import.Message.PleaseWait");
        }

        private void WorkerOnCompleted(IList<Take> completedItems, Ratio progress)
        {
            // Reads the source list, not the UI-bound collection filled via ObserveOn(UiDispatcher),
            // so failures still queued on the dispatcher are counted too.
            var failedItems = _failedItems.Items.ToList();
            if (failedItems.Any())
            {
                Log.VM.Warn($"Failed to import {failedItems.Count} of {_worker.NumWorkItems} takes.");

                // show error message but do not close dialog
                var successfulTake = completedItems.Count;
                // Counts completed takes against all work items, e.g. 3 of 5 when two failed.
                SummaryMessage = Loc.Service.GetFormattedString("Dialog.Import.Message.SuccessfullyImported", successfulTake, _worker.NumWorkItems);
                StateChanged?.Invoke(WaitDialogViewMode.Summary);
                // Pins the bar to full in the summary view regardless of where per-item updates
                // left it.
                Progress = 1;
            }
            else
            {
                Log.VM.Info($"Successfully imported {completedItems.Count} takes.");
                RaiseCloseDialog();
            }

            var takeIds = completedItems.Select(take => take.Id).ToList();
            var failedIds = failedItems.Select<IImportExportErrorVM, string>(x => x.Filename).ToList();
            // TaskCompletionSource.SetResult throws if called twice, so Completed must be raised
            // at most once per view model.
            _resultTcs.SetResult(new ImportPleaseWaitResult(takeIds, failedIds));
        }

        public bool ShowErrorReport
        {
            get => _showErrorReport;
            set => this.RaiseAndSetIfChanged(ref _showErrorReport, value);
        }
        public ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems => _failedItemsCollection;

        private void WorkerOnItemFailed(object item, Exception arg2)
        {
            // Only the exception is kept; the failing item object itself is not stored.
            _failedItems.Add(new ImportExportErrorVM(arg2));
        }

        private void WorkerOnItemProgressChanged(double itemProgress)
        {
            var completedProgress = _completedItemCount;
            var itemValue = 1d / _worker.NumWorkItems;

            // Each item is worth an equal share, e.g. with 4 items, 1 completed and the current
            // one half done: 1 × 0.25 + 0.25 × 0.5 = 0.375.
            Progress = completedProgress * itemValue + itemValue * itemProgress;
        }

        private void WorkerOnInitialized() => TotalItems = _worker.NumWorkItems;

        /// <summary>
        /// Only IOExceptions get the localized disk-error text; any other exception passes an empty
        /// string on to WorkerOnNotifyError.
        /// </summary>
        private void WorkerOnFailed(Exception error)
        {
            Failed = true;
            string? errorMessage = string.Empty;
            if (error is IOException)
            {
                errorMessage = Loc.Service.GetFormattedString("Dialog.Import.Message.DiskError", error.Message);
            }

            WorkerOnNotifyError(errorMessage);
        }

        private void WorkerOnItemStarted(int completedItemCount, int itemCount, Ratio progress)
        {
            _completedItemCount = completedItemCount;
            // Shows a 1-based position, e.g. 0 completed of 3 displays item 1 of 3.
            Message = Loc.Service.GetFormattedString("Dialog.Import.Message.Progress", completedItemCount + 1, itemCount);
        }

        private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take completedItem, Ratio progress)
        {
            // Takes the worker's own ratio, replacing the interpolated value set by
            // WorkerOnItemProgressChanged.
            Progress = progress.DecimalFractions;

            // Disable cancel button when the last item is complete (only need error message if cancel fails).
            if (progress.DecimalFractions >= 1.0)
                CanCancel = false;
        }

        /// <inheritdoc/>
        public Task RunAsync()
        {
            // Switches the view to status mode before the run begins; the returned task is the
            // worker's own.
            StateChanged?.Invoke(WaitDialogViewMode.Status);
            return _worker.RunAsync();
        }

        public ICommand CancelCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _cancelCommand ??= ReactiveCommand.Create(Cancel);
            }
        }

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

        public string? Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The finally marks the instance disposed even if disposing throws, so a repeated
            // Dispose returns early.
            try
            {
                _cds.Dispose();
                _failedItems.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void Cancel()
        {
            // Asks the worker to cancel and closes immediately, without waiting for
            // CancelCompleted.
            _worker.Cancel();
            CanCancel = false;
            RaiseCloseDialog();
        }

        /// <summary>
        /// Completes only when WorkerOnCompleted runs.
        /// </summary>
        public Task<ImportPleaseWaitResult> Result => _resultTcs.Task;
    }
}
