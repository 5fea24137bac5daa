/*
 * Presents a set of background jobs as one dialog: each model job is wrapped in a PleaseWaitJobVM,
 * bound to a UI-thread collection and combined into dialog-wide values such as visibility, whether
 * every job can be cancelled, an averaged progress and a summed remaining time. All derived values
 * are built once in the constructor as reactive pipelines over the model's job list. They are
 * exposed through ObservableAsPropertyHelper fields, so the getters only read the latest value.
 * Each pipeline logs and stops on error rather than throwing. Dispose tears down the helpers and
 * the binding subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using Humanizer;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public class PleaseWaitForJobsDialogVM:ReactiveObject, IPleaseWaitForJobsDialogVM, IDisposable
    {
        #region Fields

        /// <summary>
        /// Filled only by the Bind call in the constructor, which keeps it in step with the model's
        /// job list on the UI scheduler.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IPleaseWaitJobVM> _jobs;
        private ObservableAsPropertyHelper<bool> _canCancelAllProp;
        private ObservableAsPropertyHelper<string> _cancelAllButtonText;
        private ICommand _cancelAllCommand;
        private ObservableAsPropertyHelper<bool> _hasJobsProp;
        private ObservableAsPropertyHelper<bool> _isTotalProgressIndeterminateProp;
        private ObservableAsPropertyHelper<bool> _isVisibleProp;
        /// <summary>
        /// Holds the binding subscription, which is not an ObservableAsPropertyHelper and so is
        /// disposed through this group.
        /// </summary>
        private readonly DisposableGroup _subs = new DisposableGroup();
        private ObservableAsPropertyHelper<double> _totalProgressProp;
        private ObservableAsPropertyHelper<string> _totalTimeRemainingProp;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if jobsModel is null</exception>
        public PleaseWaitForJobsDialogVM(IPleaseWaitModel jobsModel)
        {
            if (jobsModel == null)
            {
                throw new ArgumentNullException(nameof(jobsModel));
            }
            // Shared change-set stream; both the transformed job stream and the snapshot
            // collection below are built on it.
            var observable = jobsModel.Jobs.Connect();
            var jobs = observable
                .Transform(j => (IPleaseWaitJobVM)new PleaseWaitJobVM(j));
            // ObserveOn comes before Bind so the bound collection changes only on the UI thread.
            // After every change, ShowTotalProgress is raised because it is computed from the
            // collection count and has no helper of its own.
            _subs.Add(jobs.ObserveOn(ThreadingDiscipline.UiScheduler).Bind(out _jobs)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(ShowTotalProgress))));
            // Visible whenever the model reports at least one job. Each Catch in this constructor
            // logs the error and then completes the stream with Empty, so the property keeps its
            // last value instead of faulting the view model.
            _isVisibleProp = jobsModel.Jobs.CountChanged.Select(v => v > 0).Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e,"Error when determining the value of the IsVisible property ");
                return Observable.Empty<bool>();
            }).ToProperty(this, vm => vm.IsVisible);
            // Each emission is the full current list of model jobs, so the selectors below
            // re-evaluate over every job on each add, remove or replace.
            var sourcesObz = observable.ToCollection();
            // All returns true for an empty list, so with no jobs this is true. It is re-evaluated
            // only when the list changes, not when a single job's CanCancel changes.
            _canCancelAllProp = sourcesObz.Select(v => v.All(t =>t.CanCancel)).Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e,"Error when determining whether we can cancel all or not");
                return Observable.Empty<bool>();
            }).ToProperty(this, vm => vm.CanCancelAll);
            // HasJobs reads false until _hasJobsProp is created further down, so the text starts
            // as Close and then follows HasJobs: Cancel All while jobs exist, Close otherwise.
            _cancelAllButtonText = this.WhenAnyValue(vm => vm.HasJobs).Select(v => v?"Cancel All":"Close")
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e,"Error when determining the Cancel All button text");
                    return Observable.Empty<string>();
                }).ToProperty(this,vm => vm.CancelAllButtonText);
            _hasJobsProp = jobsModel.Jobs.CountChanged.Select(v => v > 0).Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e,"Error when determining whether there are jobs or not");
                return Observable.Empty<bool>();
            }).ToProperty(this, vm => vm.HasJobs);
            // Also true for an empty list; a single determinate job among indeterminate ones makes
            // it false.
            _isTotalProgressIndeterminateProp = sourcesObz
                .Select(v => v.All(t => t.IsIndeterminate))
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e,"Error when retrieving the value for the IsTotalProgressIndeterminate property");
                    return Observable.Empty<bool>();
                }).ToProperty(this, vm => vm.IsTotalProgressIndeterminate);
            // AutoRefreshOnObservable re-emits the list whenever any job's remaining time or
            // indeterminate flag changes, not only when jobs are added or removed.
            _totalTimeRemainingProp = jobs
                .AutoRefreshOnObservable(t => t.WhenAnyValue(x => x.RemainingTimeValue, x => x.IsIndeterminate))
                .ToCollection()
                .Select(v =>
                {
                    // A total cannot be formed if any job lacks progress, so one indeterminate job
                    // blanks the whole text, as does an empty list.
                    if (v.Count == 0 || v.Any(t => t.IsIndeterminate))
                    {
                        return "";
                    }
                    // Ticks are summed, and then Humanize(2) keeps the two largest units: 90 s
                    // plus 45 s is 135 s, shown as 2 minutes, 15 seconds.
                    return TimeSpan.FromTicks(v.Sum(t => t.RemainingTimeValue.Ticks)).Humanize(2);
                })
                .Catch<string, Exception>(e =>
                {
                    Log.VM.Error(e,"Error when retrieving the total time remaining");
                    return Observable.Empty<string>();
                }).ToProperty(this, vm => vm.TotalTimeRemaining);
            // Plain mean, not weighted: jobs at 20 and 60 give 40. Indeterminate jobs report 0 and
            // so pull the average down.
            _totalProgressProp = jobs
                .AutoRefreshOnObservable(t => t.WhenAnyValue(x => x.ProgressPercent))
                .ToCollection()
                .Select(v =>
                {
                    // Returning 0 here keeps Average from throwing on an empty sequence.
                    if (v.Count == 0)
                    {
                        return 0;
                    }
                    // Each job's value is read again when the collection changes or when that
                    // job's progress changes.
                    return v.Average(t => t.ProgressPercent);
                })
                .Catch<double, Exception>(e =>
                {
                    Log.VM.Error(e,"Error when retrieving the total progress");
                    return Observable.Empty<double>();
                }).ToProperty(this, vm => vm.TotalProgress);
        }
        #endregion
        #region Implementation of IPleaseWaitForJobsDialogVM
        /// <summary>
        /// Gets the collection of active jobs
        /// </summary>
        public ReadOnlyObservableCollection<IPleaseWaitJobVM> ActiveJobs => _jobs;

        /// <summary>
        /// Gets a flag that indicates if we can cancel all the jobs or not
        /// </summary>
        public bool CanCancelAll => _canCancelAllProp?.Value ?? false;
        /// <summary>
        /// Gets the text we display on the cancel all button
        /// </summary>
        public string CancelAllButtonText => _cancelAllButtonText?.Value;
        /// <summary>
        /// Gets a command that can be used to cancel all jobs
        /// </summary>
        public ICommand CancelAllCommand => _cancelAllCommand ??= ReactiveUI.ReactiveCommand.Create(CancelAll);

        //Cancels all the jobs 
        private void CancelAll()
        {
            // Snapshots the bound collection so cancelling a job cannot change the list being
            // iterated.
            var jobs = ActiveJobs.ToList();
            if(jobs.Count == 0)
            {
                return;
            }
            foreach (var job in jobs)
            {
                // Jobs that cannot be cancelled are skipped. A failing cancel is logged, and the
                // remaining jobs are still cancelled.
                if (job.CanCancel)
                {
                    try
                    {
                        job.Cancel();
                    }
                    catch (Exception e)
                    {
                        Log.VM.Error(e,$"Error cancelling job: {job.JobName}");
                    }
                }
            }
        }
        /// <summary>
        /// Gets a flag that indicates if we have jobs or not
        /// </summary>
        public bool HasJobs => _hasJobsProp?.Value ?? false;
        /// <summary>
        /// Gets a flag that indicates the value of the IsIndeterminate property of the total progress
        /// </summary>
        public bool IsTotalProgressIndeterminate => _isTotalProgressIndeterminateProp.Value;
        /// <summary>
        /// Gets a flag that indicates if we are visible or not
        /// </summary>
        public bool IsVisible => _isVisibleProp?.Value ?? false;
        /// <summary>
        /// Gets a flag that indicates if we should show the totalprogress or not
        /// </summary>
        public bool ShowTotalProgress => ActiveJobs.Count >= 2;
        /// <summary>
        /// Gets the value of the total progress
        /// </summary>
        public double TotalProgress => _totalProgressProp?.Value ?? 0;
        /// <summary>
        /// Gets the total time remaining
        /// </summary>
        public string TotalTimeRemaining => _totalTimeRemainingProp?.Value;
        #endregion

        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            // Each helper is disposed and nulled so the guarded getters fall back to their
            // defaults afterwards; the binding held in _subs is torn down last.
            _totalProgressProp?.Dispose();
            _totalProgressProp = null;
            _totalTimeRemainingProp?.Dispose();
            _totalTimeRemainingProp = null;
            _isTotalProgressIndeterminateProp?.Dispose();
            _isTotalProgressIndeterminateProp = null;
            _hasJobsProp?.Dispose();
            _hasJobsProp = null;
            _cancelAllButtonText?.Dispose();
            _cancelAllButtonText = null;
            _canCancelAllProp?.Dispose();
            _canCancelAllProp = null;
            _isVisibleProp?.Dispose();
            _isVisibleProp = null;
            _subs.Dispose();
        }
        #endregion
    }
}
