/*
 * Drives a please-wait dialog for a database import. The constructor subscribes to the import
 * worker's events and turns them into the bound Message, Progress, CanCancel, Failed and summary
 * state, then initializes the worker if needed. RunAsync announces the Started view mode and runs
 * the worker. Per-item failures collect in a source list that is mirrored onto the UI dispatcher
 * as FailedItems. When the worker completes, the dialog either switches to an import summary or
 * closes, and Result completes with the imported take ids and the failed file names.
 */
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Enums;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class ImportPleaseWaitVM : ViewModelDialogBase, IImportPleaseWaitVM
    {
        private readonly IDatabaseImportWorker _worker;
        private readonly DisposableGroup _cds = new DisposableGroup();
        private bool _canCancel;
        private ICommand _cancelCommand;
        private string _message;
        private double _progress;
        private double _totalItems;
        private int _completedItemCount;
        private bool _showErrorReport;
        private string _summaryMessage;
        /// <summary>
        /// WorkerOnCompleted sets this result, so awaiting Result waits for the worker's Completed
        /// event.
        /// </summary>
        private readonly TaskCompletionSource<ImportPleaseWaitResult> _resultTcs;

        public event Action<WaitDialogViewMode> StateChanged;

        public ImportPleaseWaitVM(IDatabaseImportWorker worker, ISchedulers schedulers)
        {
            _resultTcs = new TaskCompletionSource<ImportPleaseWaitResult>();

            _worker = worker;
            _worker.ItemProgressChanged += WorkerOnItemProgressChanged;
            _worker.ItemStarted += WorkerOnItemStarted;
            _worker.ItemComplete += WorkerOnItemComplete;
            _worker.NotifyError += WorkerOnNotifyError;
            _worker.Initialized += WorkerOnInitialized;
            _worker.Failed += WorkerOnFailed;
            _worker.ItemFailed += WorkerOnItemFailed;
            // Cancelling is enabled only once the worker reports it has started; the item count
            // and adjustment arguments are not used here.
            _worker.Started += (numItems, consolidationRatioAdjustment) =>
            {
                CanCancel = true;
            };

            _worker.CancelStarted += () =>
            {
                Message = "Please wait while cancelling";
            };

            // Closes the dialog once the worker has finished cancelling.
            _worker.CancelCompleted += RaiseCloseDialog;

            _worker.Completed += WorkerOnCompleted;

            // Failed items added from worker events reach FailedItems on the UI dispatcher, and
            // Dispose ends this subscription through _cds. Bind assigns the read-only collection
            // field, which is why this has to happen in the constructor.
            _cds.Add(_failedItems
                            .Connect()
                            .ObserveOn(schedulers.UiDispatcher)
                            .Bind(out _failedItemsCollection)
                            .Subscribe());

            // Handlers are attached first, so an Initialized event raised during Initialize
            // reaches WorkerOnInitialized and sets TotalItems.
            if (_worker.IsInitialized == false)
            {
                _worker.Initialize();
            }

            Message = "Importing recordings, please wait. This may take a few minutes.";
        }

        public bool IsIndeterminate { get; set; }

        public bool Failed { get; private set; }

        public string SummaryMessage
        {
            get { return _summaryMessage; }
            set
            {
                SetValue(ref _summaryMessage, value, false, "SummaryMessage");
            }
        }

        private void WorkerOnCompleted(IList<Take> completedItems, UnitsNet.Ratio progress)
        {
            // Reads the source list, so failures not yet dispatched to the UI thread are also
            // counted.
            var failedItems = _failedItems.Items.ToList();
            // With any failure, the dialog stays open in summary mode at full progress so the
            // counts can be read; otherwise it closes at once.
            if (failedItems.Count > 0)
            {
                Log.VM.Warn($"Failed to import {failedItems.Count} of {_worker.NumWorkItems} takes.");

                var numCompleted = completedItems.Count;
                var numTotal = _worker.NumWorkItems;
                // For example, 8 completed out of 10 work items reads "Successfully imported: 8
                // out of 10 items".
                SummaryMessage = "Successfully imported: " + numCompleted.ToString() + " out of " + numTotal.ToString() + " items";

                StateChanged?.Invoke(WaitDialogViewMode.ImportSummary);
                Progress = 1.0;
            }
            else
            {
                Log.VM.Info($"Successfully imported {completedItems.Count} takes.");
                RaiseCloseDialog();
            }

            var completedItemIds = completedItems.Select(take => take.id).ToList();
            var failedItemNames = failedItems.Select(x => x.Filename).ToList();
            // Result completes in both branches, with the ids of imported takes and the file names
            // of failed ones.
            _resultTcs.SetResult(new ImportPleaseWaitResult(completedItemIds, failedItemNames));
        }

        public bool ShowErrorReport
        {
            get { return _showErrorReport; }
            set
            {
                SetValue(ref _showErrorReport, value, false, "ShowErrorReport");
            }
        }

        private readonly SourceList<IImportExportErrorVM> _failedItems = new SourceList<IImportExportErrorVM>();
        private readonly ReadOnlyObservableCollection<IImportExportErrorVM> _failedItemsCollection;
        private bool _isDisposed;

        public ReadOnlyObservableCollection<IImportExportErrorVM> FailedItems => _failedItemsCollection;

        /// <summary>
        /// Only the exception is kept; the item argument is ignored.
        /// </summary>
        private void WorkerOnItemFailed(object item, Exception arg2)
        {
            _failedItems.Add(new ImportExportErrorVM(arg2));
        }

        /// <summary>
        /// Overall progress is the share of finished items plus the current item's fraction of one
        /// share. With 4 work items, 1 completed and itemProgress 0.5, the result is 1 × 0.25 +
        /// 0.25 × 0.5 = 0.375.
        /// </summary>
        void WorkerOnItemProgressChanged(double itemProgress)
        {
            // _completedItemCount is updated only in WorkerOnItemStarted, so it holds the count
            // reported when the current item began.
            double previousProgress = _completedItemCount;
            double itemIncrementSize = 1.0 / _worker.NumWorkItems;
            Progress = previousProgress * itemIncrementSize + itemIncrementSize * itemProgress;
        }

        private void WorkerOnInitialized()
        {
            TotalItems = _worker.NumWorkItems;
        }

        private void WorkerOnFailed(Exception error)
        {
            Failed = true;

            // Only an IOException gets message text; for any other exception, the error dialog is
            // sent with an empty message.
            var messageBoxText = string.Empty;

            if (error is IOException)
            {
                messageBoxText = $"An unfortunate error happened while importing file(s): {error.Message}";
            }

            WorkerOnNotifyError(messageBoxText);
        }

        private void WorkerOnItemStarted(int completedItemCount, int itemCount, UnitsNet.Ratio progress)
        {
            _completedItemCount = completedItemCount;

            // The count is zero-based, so 0 completed out of 5 reads "Importing recording 1 of 5".
            Message = $"Importing recording {completedItemCount + 1} of {itemCount}.";
        }

        private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take completedItem, UnitsNet.Ratio progress)
        {
            // The worker's ratio replaces the value computed in WorkerOnItemProgressChanged.
            Progress = progress.DecimalFractions;

            // At 100% the import can no longer be cancelled.
            if (progress.DecimalFractions >= 1)
            {
                CanCancel = false;
            }
        }

        private void WorkerOnNotifyError(string errorMessage)
        {
            // Both error paths, a notified error and a worker failure, set Failed before the error
            // dialog message is sent.
            Failed = true;

            Messenger.Default.Send(
                new TelnoRenDialogMessage("Error", errorMessage, MessageBoxButton.Ok,
                    TelnoRenDialogsEnum.ErrorMessage));
        }

        public Task RunAsync()
        {
            StateChanged?.Invoke(WaitDialogViewMode.Started);

            // The returned task is the worker's own, so callers await the import itself rather
            // than Result.
            return _worker.RunAsync();
            
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));
            }
        }

        public bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                SetValue(ref _canCancel, value, false, "CanCancel");
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetValue(ref _progress, value, false, "Progress");
            }
        }

        public double TotalItems
        {
            get
            {
                return _totalItems;
            }

            private set
            {
                SetValue(ref _totalItems, value, false, "TotalItems");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                SetValue(ref _message, value, false, "Message");
            }
        }

        public void Dispose()
        {
            // A second call does nothing, and the flag is set in finally, so this holds even if
            // disposing throws.
            if (_isDisposed) return;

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
            // The dialog closes right away instead of waiting for CancelCompleted, which also
            // calls RaiseCloseDialog.
            _worker.Cancel();

            // don't allow them to hit cancel again, so they don't push a cancel behind another cancel
            CanCancel = false;

            RaiseCloseDialog();
        }

        public Task<ImportPleaseWaitResult> Result => _resultTcs.Task;
    }
}
