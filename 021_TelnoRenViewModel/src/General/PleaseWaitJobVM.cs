/*
 * Wraps one model job for display, turning its progress object and task status into bindable
 * values and forwarding cancellation. Whether the job reports progress is fixed at construction.
 * With progress, three helpers follow the model's Progress property; without it, those values stay
 * at their defaults (0, empty text, zero time). IsRunning is derived from TaskStatus in either
 * case. Name, description and CanCancel are read straight from the model on each access.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Humanizer;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General
{
    public sealed class PleaseWaitJobVM : ReactiveObject, IPleaseWaitJobVM, IDisposable
    {
        #region Fields

        private readonly IPleaseWaitJob _job;
        private ICommand _cancelCommand;
        private ObservableAsPropertyHelper<bool> _isRunningProp;
        private ObservableAsPropertyHelper<double> _progressPercentProp;
        private readonly DisposableGroup _subs = new DisposableGroup();
        private ObservableAsPropertyHelper<string> _remainingTimeProp;
        private ObservableAsPropertyHelper<TimeSpan> _remainingTimeValueProp;
        #endregion
        #region Constructors

        /// <summary>
        /// Every pipeline subscribes to the model job immediately, so the values are live as soon
        /// as construction finishes.
        /// </summary>
        public PleaseWaitJobVM(IPleaseWaitJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }
            _job = job;
            // Decided once: if Progress is assigned later, the job stays indeterminate and its
            // percent and time helpers are never created.
            IsIndeterminate = job.Progress == null;
            if (job.Progress != null)
            {
                // WhenAnyValue emits the current Progress at once and again on each change, and
                // the percentage is read from that object. If a selector throws, the error is
                // logged and the property keeps its last value.
                _progressPercentProp = job.WhenAnyValue(v => v.Progress).Select(v => v.Progress).Catch<double, Exception>(e =>
                    {
                        Log.VM.Error(e,"Error when retrieving the progress in percent");
                        return Observable.Empty<double>();
                    })
                    .ToProperty(this, vm => vm.ProgressPercent);
    
                // Humanize(2) gives at most two units, so 3725 seconds reads as 1 hour, 2 minutes.
                _remainingTimeProp = job.WhenAnyValue(v => v.Progress)
                    .Select(v => v.RemainingTime.Humanize(2)).Catch<string, Exception>(e =>
                    {
                        Log.VM.Error(e,"Error when retrieving the remaining time");
                        return Observable.Empty<string>();
                    })
                    .ToProperty(this, vm => vm.RemainingTime);
    
                // The raw TimeSpan is kept alongside the text so the dialog can sum remaining
                // times across jobs.
                _remainingTimeValueProp = job.WhenAnyValue(v => v.Progress)
                    .Select(v => v.RemainingTime).Catch<TimeSpan, Exception>(e =>
                    {
                        Log.VM.Error(e,"Error when retrieving the remaining time value");
                        return Observable.Empty<TimeSpan>();
                    })
                    .ToProperty(this, vm => vm.RemainingTimeValue);
            }
            // Only TaskStatus.Running counts as running; waiting, completed, faulted and cancelled
            // states all give false.
            _isRunningProp = job.WhenAnyValue(o => o.TaskStatus).Select(s => s == TaskStatus.Running)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e,"Error when determining the value of the IsRunning property");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsRunning);
        }
        #endregion
        #region Implementation of IPleaseWaitJobVM

        /// <summary>
        /// Gets a flag that indicates if we can cancel this job or not
        /// </summary>
        public bool CanCancel => _job.CanCancel;
        /// <summary>
        /// Gets a command that can be used to cancel this job
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= ReactiveUI.ReactiveCommand.Create(Cancel);

        /// <inheritdoc />
        public bool IsIndeterminate { get; }

        /// <summary>
        /// Gets a flag that indicates if this job is running or not
        /// </summary>
        public bool IsRunning => _isRunningProp?.Value ?? false;

        /// <summary>
        /// Gets the name of the job
        /// </summary>
        public string JobName => _job.JobName;


        /// <summary>
        /// Gets the progress in percent
        /// </summary>
        public double ProgressPercent => _progressPercentProp?.Value ?? 0;
        /// <summary>
        /// Gets the remaining time
        /// </summary>
        public string RemainingTime => _remainingTimeProp?.Value ?? "";
        /// <summary>
        /// Gets the remaining time
        /// </summary>
        public TimeSpan RemainingTimeValue => _remainingTimeValueProp?.Value ?? new TimeSpan();
        /// <summary>
        /// Gets the status message
        /// </summary>
        public string StatusMessage => _job.Description;

        /// <summary>
        /// Invokes the cancel of the job
        /// </summary>
        public void Cancel()
        {
            // The guard means a job that cannot be cancelled is left alone, whether this is
            // reached through the command or called directly.
            if (_job.CanCancel)
            {
                _job.Cancel();
            }
        }
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Nulling the helpers makes the getters return their defaults after disposal.
        /// </summary>
        public void Dispose()
        {
            _isRunningProp?.Dispose();
            _isRunningProp = null;
            _remainingTimeValueProp?.Dispose();
            _remainingTimeValueProp = null;
            _remainingTimeProp?.Dispose();
            _remainingTimeProp = null;
            _progressPercentProp?.Dispose();
            _progressPercentProp = null;
            _subs.Dispose();
        }
        #endregion
    }
}
