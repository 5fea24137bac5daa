/*
 * Debug view model that repeatedly drives captures, activity switches, take opening and data box
 * reselection to stress the application. Four of these run through
 * IntervalBasedStressTestingActionVM, a System.Timers timer that invokes a callback every
 * IntervalMilliseconds while Enabled is true. Each of those four switches its own Enabled off when
 * its callback throws. The fifth, MixedCaptureAndPlaybackTestingVM, runs a cancellable background
 * loop that alternates capture cycles and take opens. Disposing StressTestingVM disposes all five
 * and ends the CanStartNewCapture subscription.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.DirectShow.Clock;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using MotionCatalyst.Logging;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using Timer = System.Timers.Timer;
using IStartCaptureModel = TelnoRen.Model.Interfaces.IStartCaptureModel;
using PrecisionClockSystemClock = MelraLin.Video.DirectShow.Clock.PrecisionClockSystemClock;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
#nullable enable
namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class StressTestingVM : ReactiveObject, IStressTestingVM, IDisposable
{
    private bool _isDisposed;
    private readonly IMessageDialogService _messageDialogService;
    private readonly DisposableGroup _cds = new();

    public StressTestingVM(
        IActiveCaptureModel activeCaptureModel,
        IAnalysisCaptureVM captureVM, ICaptureModel captureModel,
        ManualTriggerModel manualTriggerModel,
        ISportActivityModel sportActivityModel,
        IStackModel stackModel,
        IStartCaptureModel startCaptureModel,
        IWorkModel workModel,
        IDataBoxesVM dataBoxesVM,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;

        ArgumentNullException.ThrowIfNull(activeCaptureModel);
        ArgumentNullException.ThrowIfNull(captureVM);
        ArgumentNullException.ThrowIfNull(captureModel);
        ArgumentNullException.ThrowIfNull(manualTriggerModel);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(stackModel);
        ArgumentNullException.ThrowIfNull(startCaptureModel);
        ArgumentNullException.ThrowIfNull(workModel);

        // Caches the latest CanStartNewCapture value so the timer callback can read it
        // synchronously; until the first emission it stays false and capture ticks do nothing.
        var canStartCapture = false;
        _cds.Add(startCaptureModel.CanStartNewCapture.Subscribe(v => canStartCapture = v));
        
        IntervalTestingCapture = new IntervalBasedStressTestingActionVM(
            async clock =>
            {
                // A tick that arrives while no capture can start is skipped, not queued; otherwise
                // the clock's current time span is passed to StartCaptureAsync.
                if (canStartCapture)
                {
                    try
                    {
                        // The lambda is async void, so every exception is caught here and none
                        // escapes on the timer thread.
                        await startCaptureModel.StartCaptureAsync(clock.GetTimeSpan());
                    }
                    catch (CaptureModelException e)
                    {
                        // If failing, it's not much we can do ¯\_(ツ)_/¯
                        DisableIntervalTesting(IntervalTestingCapture);
                        Log.VM.Error(e, "Capture failed");
                        // Only CaptureModelException is reported to the user, through a dialog
                        // message sent on the default Messenger; other exceptions below are only
                        // logged.
                        var message = new TelnoRenDialogMessage(
                            "Capture failed",
                            $"Unable to capture, error message is: {e.Message}. Check log file for stack trace",
                            MessageBoxButton.OK,
                            TelnoRenDialogsEnum.DebugCaptureFailed,
                            null,
                            null,
                            null);
                        Messenger.Default.Send(message);
                    }
                    catch (Exception e)
                    {
                        DisableIntervalTesting(IntervalTestingCapture);
                        Log.VM.Error(e, "Capture failed");
                    }
                }
            });
        
        IntervalTestingCaptureChangeActivity = new IntervalBasedStressTestingActionVM(
            _ =>
            {
                try
                {
                    // Each tick picks a random licensed activity and makes it current; any
                    // exception from picking or setting stops this action and shows a dialog, but
                    // the exception itself is not logged.
                    var selectedActivity = sportActivityModel.LicensedActivities.Items.GetRandomElement();
                    sportActivityModel.SetCurrentActivity(selectedActivity);
                }
                catch (Exception)
                {
                    // If failing, it's not much we can do ¯\_(ツ)_/¯
                    DisableIntervalTesting(IntervalTestingCaptureChangeActivity);
                    _messageDialogService.ShowErrorDialog(
                        $"Change activity failed",
                        $"Debug mode couldn't change the activity");
                }
            });
        
        IntervalTestingPlaybackOpenTake = new IntervalBasedStressTestingActionVM(
            async _ =>
            {
                try
                {
                    // The async lambda returns to the timer at its first await, so a slow open
                    // does not hold back the next tick and opens into view port A can overlap.
                    await workModel.OpenTakeAsync(ViewPort.A, stackModel.StackTakes.Items.GetRandomElement());
                }
                catch (Exception)
                {
                    // If failing, it's not much we can do ¯\_(ツ)_/¯
                    DisableIntervalTesting(IntervalTestingPlaybackOpenTake);
                    _messageDialogService.ShowErrorDialog(
                        $"Open take failed",
                        $"Open take failed due to an unknown error.");
                }
            });
        
        // Unlike the other actions this one has no timer; it runs its own loop, started and
        // stopped through its Enabled property.
        MixedCaptureAndPlaybackTesting = new MixedCaptureAndPlaybackTestingVM(captureModel,
            activeCaptureModel,
            workModel,
            manualTriggerModel,
            stackModel,
            captureVM,
            messageDialogService);
        
        ChangeDataBoxSelection = new IntervalBasedStressTestingActionVM(
            _ =>
            {
                try
                {
                    // Walks every value of the domain-model ViewPort enum, not the aliased
                    // ViewPort used elsewhere, and data box slots 0 to 3, so one tick touches at
                    // most four slots per view port. Slots that are null or have no entry list are
                    // skipped.
                    foreach (var viewPort in Enum.GetValues<MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort>())
                    {
                        for (var dataBoxIdx = 0; dataBoxIdx < 4; dataBoxIdx++)
                        {
                            var dataBoxSlotVM = dataBoxesVM.Get(viewPort, dataBoxIdx);
                            if (dataBoxSlotVM is not null && dataBoxSlotVM.AvailableEntries is not null)
                            {
                                dataBoxSlotVM.SelectedEntry = dataBoxSlotVM.AvailableEntries.GetRandomElement();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DisableIntervalTesting(ChangeDataBoxSelection);
                    // This dialog includes the full exception text, unlike the other actions'
                    // dialogs.
                    _messageDialogService.ShowErrorDialog(
                        $"Switching databox failed",
                        $"Changing databox failed due to unknown error:\n{e}");
                }
            });
    }
    
    public IIntervalBasedStressTestingActionVM ChangeDataBoxSelection { get; }
    
    public IIntervalBasedStressTestingActionVM IntervalTestingPlaybackOpenTake { get; }

    public IIntervalBasedStressTestingActionVM IntervalTestingCapture { get; }

    public IIntervalBasedStressTestingActionVM IntervalTestingCaptureChangeActivity { get; }
    
    public IMixedCaptureAndPlaybackTestingVM MixedCaptureAndPlaybackTesting { get; }

    /// <summary>
    /// Safe to call more than once. The flag is set in finally, so a throwing dispose still counts
    /// as done. The child test view models are disposed too, so their timers and loop stop.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cds.Dispose();
            IntervalTestingCapture.Dispose();
            IntervalTestingCaptureChangeActivity.Dispose();
            IntervalTestingPlaybackOpenTake.Dispose();
            ChangeDataBoxSelection.Dispose();
            MixedCaptureAndPlaybackTesting.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
    
    /// <summary>
    /// Setting Enabled to false makes UpdateTimer stop the timer, so no new ticks fire; a callback
    /// already running finishes on its own.
    /// </summary>
    private void DisableIntervalTesting(IIntervalBasedStressTestingActionVM testing)
    {
        testing.Enabled = false;
    }

    /// <summary>
    /// Runs captures and take opens in a loop on a thread-pool task. Setting Enabled to true starts
    /// the loop; setting it to false or calling Dispose cancels the loop's token.
    /// </summary>
    private sealed class MixedCaptureAndPlaybackTestingVM : ReactiveObject, IMixedCaptureAndPlaybackTestingVM, IDisposable
    {
        private readonly ICaptureModel _captureModel;
        private readonly IActiveCaptureModel _activeCaptureModel;
        private readonly IWorkModel _workModel;
        private readonly ManualTriggerModel _manualTriggerModel;
        private readonly IStackModel _stackModel;
        private readonly IAnalysisCaptureVM _captureVM;
        private readonly IMessageDialogService? _messageDialogService;
        private bool _enabled;
        private bool _isDisposed;

        public MixedCaptureAndPlaybackTestingVM(ICaptureModel captureModel,
            IActiveCaptureModel activeCaptureModel,
            IWorkModel workModel,
            ManualTriggerModel manualTriggerModel,
            IStackModel stackModel,
            IAnalysisCaptureVM captureVM,
            IMessageDialogService? messageDialogService)
        {
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _manualTriggerModel = manualTriggerModel ?? throw new ArgumentNullException(nameof(manualTriggerModel));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
            _captureVM = captureVM ?? throw new ArgumentNullException(nameof(captureVM));
            // The dialog service is optional, so every use of it goes through a null-conditional
            // call.
            _messageDialogService = messageDialogService;
        }

        public int TimeToWaitInBufferingMilliseconds
        {
            get => _timeToWaitInBufferingMilliseconds;
            set => this.RaiseAndSetIfChanged(ref _timeToWaitInBufferingMilliseconds, value);
        }
        
        /// <summary>
        /// Both counts are read afresh on each pass of the loop, so an edit takes effect on the
        /// next pass; a zero skips that phase. Neither raises change notifications.
        /// </summary>
        public int NumberOfCaptures { get; set; }
        
        public int NumberOfPlaybackOpenTakes { get; set; }
        
        /// <inheritdoc/>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _enabled, value);
                if (!value)
                {
                    _actionTaskCts?.Cancel();
                }
                else
                {
                    // The counters restart from zero each time the test is switched on.
                    CompletedCaptures = 0;
                    CompletedOpens = 0;
                    // The token is also given to Task.Run, so a cancel before the task starts
                    // means PerformActions never runs.
                    _actionTaskCts = new CancellationTokenSource();
                    Task.Run(async () =>
                    {
                        await PerformActions(_actionTaskCts.Token);

                    }, _actionTaskCts.Token).OnError(e =>
                    {
                        _messageDialogService?.ShowErrorDialog($"Mixed mode stress testing failed", $"Mixed mode stress testing failed due to unknown error");

                        // If failing, it's not much we can do ¯\_(ツ)_/¯
                        Log.VM.Error(e, "Action task failed");
                    });
                }
            }
        }

        private CancellationTokenSource? _actionTaskCts;
        private int _completedOpens;
        private int _completedCaptures;
        private int _timeToWaitInBufferingMilliseconds = 1000;

        /// <summary>
        /// Each pass runs NumberOfCaptures capture cycles, then NumberOfPlaybackOpenTakes take
        /// opens, then a short pause. Cancellation is seen only at the top of the loop and inside
        /// the Task.Delay calls. StartBufferingAsync, WaitForCapturesToFinishAsync and
        /// OpenTakeAsync get no token, so they run to completion.
        /// </summary>
        private async Task PerformActions(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                for (var i = 0; i < NumberOfCaptures; i++)
                {
                    // Arming happens only from Idle: the capture view model's toggle-arm command
                    // runs, then buffering is started. In any other state the cycle continues with
                    // whatever state the model is in.
                    if (_captureModel.CurrentState.Latest() == CaptureModelState.Idle)
                    {
                        _captureVM.ToggleArmCommand.Execute(null);
                        await _captureModel.StartBufferingAsync();
                    }
                    
                    // Polls up to five times, one second apart, for Buffering and fires the manual
                    // trigger once it appears. If Buffering never shows within about five seconds,
                    // no trigger fires, but the cycle still runs on and CompletedCaptures is still
                    // incremented.
                    for (var j = 0; j < 5; j++)
                    {
                        if (_captureModel.CurrentState.Latest() == CaptureModelState.Buffering)
                        {
                            _manualTriggerModel.Execute();
                            break;
                        }
                        await Task.Delay(1.s(), token);    
                    }
                    
                    await Task.Delay(1.s(), token);
                    
                    // After the one-second settle delay, the loop waits for active captures to
                    // finish, then polls each second until the state leaves Capturing.
                    await _activeCaptureModel.WaitForCapturesToFinishAsync();

                    while (_captureModel.CurrentState.Latest() == CaptureModelState.Capturing)
                    {
                        await Task.Delay(1.s(), token);
                    }

                    CompletedCaptures++;
                }
                
                for (var i = 0; i < NumberOfPlaybackOpenTakes; i++)
                {
                    try
                    {
                        // A failed open shows a dialog and is rethrown, which ends the loop and
                        // faults the task, so it also reaches the OnError handler attached in
                        // Enabled.
                        await _workModel.OpenTakeAsync(ViewPort.A, _stackModel.StackTakes.Items.GetRandomElement());
                        CompletedOpens++;
                    }
                    catch (Exception)
                    {
                        _messageDialogService?.ShowErrorDialog($"Open take failed", $"Open take failed failed due to an unknown error.");
                        throw;
                    }
                }
                
                // The 100 ms pause keeps a pass with both counts at zero from spinning the loop
                // without a break.
                await Task.Delay(100.ms(), token);
            }
        }
        
        public int CompletedCaptures
        {
            get => _completedCaptures;
            private set => this.RaiseAndSetIfChanged(ref _completedCaptures, value);
        }

        public int CompletedOpens
        {
            get => _completedOpens;
            private set => this.RaiseAndSetIfChanged(ref _completedOpens, value);
        }

        /// <summary>
        /// Dispose only requests cancellation; it does not wait for the loop to stop.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _actionTaskCts?.Cancel();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }

    /// <summary>
    /// Wraps a System.Timers timer that calls the callback every IntervalMilliseconds while Enabled
    /// is true, passing a precision clock shared by all ticks. The timer is created on the first
    /// set of either property, so nothing runs before that.
    /// </summary>
    private sealed class IntervalBasedStressTestingActionVM(Action<IPrecisionClock> onTimerElapsed)
        : ReactiveObject, IIntervalBasedStressTestingActionVM, IDisposable
    {
        private readonly Action<IPrecisionClock> _onTimerElapsed = onTimerElapsed ?? throw new ArgumentNullException(nameof(onTimerElapsed));
        private bool _enabled;
        private Timer? _captureTimer;
        private bool _isDisposed;
        private PrecisionClockSystemClock? _clock;

        public int IntervalMilliseconds
        {
            get => _intervalMilliseconds;
            set
            {
                this.RaiseAndSetIfChanged(ref _intervalMilliseconds, value);
                UpdateTimer(value);
            }
        }

        /// <inheritdoc/>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _enabled, value);
                UpdateTimer(IntervalMilliseconds);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _captureTimer?.Dispose();
                _clock?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The default of 1000 ms gives one tick per second.
        /// </summary>
        private int _intervalMilliseconds = 1_000;

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so callbacks run off the UI thread. The clock
        /// is created at the first tick, reused for every later tick, and disposed with this
        /// object.
        /// </summary>
        private void CaptureTimerOnElapsed(object? sender, ElapsedEventArgs elapsedEventArgs) => _onTimerElapsed.Invoke(_clock ??= new PrecisionClockSystemClock());

        private void UpdateTimer(int milliseconds)
        {
            if (_captureTimer is null)
            {
                _captureTimer = new Timer();
                _captureTimer.Elapsed += CaptureTimerOnElapsed;
            }

            // System.Timers.Timer rejects an interval of zero or less with an ArgumentException.
            // Because RaiseAndSetIfChanged runs first, the property keeps the rejected value.
            // Setting Interval on a running timer restarts its countdown.
            _captureTimer.Interval = TimeSpan.FromMilliseconds(milliseconds).TotalMilliseconds;
            // Enabled is copied on every call, so changing the interval while disabled does not
            // start the timer.
            _captureTimer.Enabled = Enabled;
        }
    }
}
