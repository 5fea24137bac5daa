/*
 * Provides debug stress tests that repeat a capture, an activity change, a take open or a data box
 * change on a timer, plus a mixed loop that alternates captures and playback opens. Each interval
 * test is an IntervalBasedStressTestingActionVM wrapping a System.Timers.Timer, which calls its
 * callback with a lazily created precision clock. A failing callback sets its own Enabled to
 * false, which stops its timer. The mixed test runs a cancellable background task that Enabled =
 * true starts and Enabled = false or Dispose cancels. Dispose releases the CanStartNewCapture
 * subscription and the child tests.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MelraLin.Video.DirectShow.Clock;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Licensing;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class StressTestingVM : ReactiveObject, IStressTestingVM
{
    #region Fields

    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;

    #endregion


    public StressTestingVM(
        IActiveCaptureModel activeCaptureModel,
        IAnalysisCaptureVM captureVM,
        ICaptureModel captureModel,
        ManualTriggerModel manualTriggerModel,
        ISportActivityModel sportActivityModel,
        IStackModel stackModel,
        IStartCaptureModel startCaptureModel,
        IWorkModel workModel,
        IDataBoxesVM dataBoxesVM)
    {
        ArgumentNullException.ThrowIfNull(activeCaptureModel);
        ArgumentNullException.ThrowIfNull(captureVM);
        ArgumentNullException.ThrowIfNull(captureModel);
        ArgumentNullException.ThrowIfNull(manualTriggerModel);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(stackModel);
        ArgumentNullException.ThrowIfNull(startCaptureModel);
        ArgumentNullException.ThrowIfNull(workModel);
        // Captured by the capture test's callback and kept at the latest CanStartNewCapture value
        // by the subscription below, so a tick while no capture can start does nothing.
        var canStartCapture = false;
        _cds.Add(startCaptureModel.CanStartNewCapture.Subscribe(v => canStartCapture = v));
        // The async lambda is passed as an Action, so it becomes async void: every exception is
        // caught here, since none may escape on the timer thread.
        IntervalTestingCapture = new IntervalBasedStressTestingActionVM(async clock =>
        {
            if (canStartCapture)
            {
                try
                {
                    // The time comes from the action VM's clock, which is created on the first
                    // tick and reused for every later tick.
                    await startCaptureModel.StartCaptureAsync(clock.GetTimeSpan());
                }
                catch (CaptureModelException e)
                {
                    // Reading the property inside the lambda works because the timer fires only
                    // after Enabled is set, and by then the constructor has assigned it.
                    DisableIntervalTesting(IntervalTestingCapture);
                    
                    Log.VM.Error(e, "Capture failed");
                    var io = new TelnoRenDialogMessage(
                        "Capture failed", 
                        "Unable to capture, error message is: " + e.Message + ". Check log file for stack trace");
                    // Capture model errors reach the user through a messenger dialog message;
                    // other exceptions below are only logged.
                    Messenger.Default.Send(io);
                }
                catch (Exception e)
                {
                    DisableIntervalTesting(IntervalTestingCapture);
                    Log.VM.Error(e, "Capture failed");
                }
            }
        });
        IntervalTestingCaptureChangeActivity = new IntervalBasedStressTestingActionVM(_ =>
        {
            try
            {
                // Any exception from picking or setting the activity disables this test and shows
                // an error dialog.
                var current = sportActivityModel.LicensedActivities.Items.GetRandomElement();
                sportActivityModel.SetCurrentActivity(current);
            }
            catch (Exception)
            {
                DisableIntervalTesting(IntervalTestingCaptureChangeActivity);
                MessageDialog.Current.ShowErrorDialog("Change activity failed", "Debug mode couldn't change the activity");
            }
        });
        IntervalTestingPlaybackOpenTake = new IntervalBasedStressTestingActionVM(async _ =>
        {
            try
            {
                // A random take from the stack is opened in ViewA on every tick until an exception
                // disables the test.
                await workModel.OpenTakeAsync(ViewPort.ViewA, stackModel.StackTakes.Items.GetRandomElement());
            }
            catch (Exception)
            {
                DisableIntervalTesting(IntervalTestingPlaybackOpenTake);
                MessageDialog.Current.ShowErrorDialog("Open take failed", "Open take failed due to an unknown error.");
            }
            
        });

        MixedCaptureAndPlaybackTesting = new MixedCaptureAndPlaybackTestingVM(
            captureModel,
            activeCaptureModel,
            workModel,
            manualTriggerModel,
            stackModel,
            captureVM);
        
        ChangeDataBoxSelection = new IntervalBasedStressTestingActionVM(_ =>
        {
            try
            {
                // Each view port is tried with projection indexes 0 to 3; slots that are null or
                // have no AvailableEntries list are skipped.
                foreach (var viewPort in Enum.GetValues<ViewPort>())
                {
                    for (var projectionIndex = 0; projectionIndex < 4; projectionIndex++)
                    {
                        var slot = dataBoxesVM.Get(viewPort, projectionIndex);
                        if(slot is null || slot.AvailableEntries is null) continue;
                        var entry = slot.AvailableEntries.GetRandomElement();
                        slot.SelectedEntry = entry;
                    }
                }
            }
            catch (Exception e)
            {
                DisableIntervalTesting(ChangeDataBoxSelection);
                MessageDialog.Current.ShowErrorDialog("Switching databox failed",
                    "Changing databox failed due to unknown error:\n" + e);
            }
        });
    }

    public IIntervalBasedStressTestingActionVM ChangeDataBoxSelection { get; }

    public IIntervalBasedStressTestingActionVM IntervalTestingPlaybackOpenTake { get; }
    public IIntervalBasedStressTestingActionVM IntervalTestingCapture { get; }
    public IIntervalBasedStressTestingActionVM IntervalTestingCaptureChangeActivity { get; }
    public IMixedCaptureAndPlaybackTestingVM MixedCaptureAndPlaybackTesting { get; }
    /// <summary>
    /// Idempotent: releases the startCaptureModel subscription and disposes the child action view
    /// models.
    /// </summary>
    public void Dispose()
    {
        if(_isDisposed) return;
        try
        {
            // Children are disposed only if they implement IDisposable; if one Dispose throws, the
            // later ones are skipped and the flag is still set.
            _cds.Dispose();
            (IntervalTestingCapture as IDisposable)?.Dispose();
            (IntervalTestingCaptureChangeActivity as IDisposable)?.Dispose();
            (IntervalTestingPlaybackOpenTake as IDisposable)?.Dispose();
            (ChangeDataBoxSelection as IDisposable)?.Dispose();
            (MixedCaptureAndPlaybackTesting as IDisposable)?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void DisableIntervalTesting(IIntervalBasedStressTestingActionVM testing)
    {
        // Setting Enabled to false runs UpdateTimer, which disables the underlying timer, so no
        // further ticks start.
        testing.Enabled = false;
    }

    #region Internal VM definitions

    /// <summary>
    /// Runs the capture-then-playback loop on a background task while Enabled is true, counting
    /// completed captures and opens for display.
    /// </summary>
    private sealed class MixedCaptureAndPlaybackTestingVM : ReactiveObject, IMixedCaptureAndPlaybackTestingVM
    {
        #region Fields

        private readonly ICaptureModel _captureModel;
        private readonly IActiveCaptureModel _activeCaptureModel;
        private readonly IWorkModel _workModel;
        private readonly ManualTriggerModel _manualTriggerModel;
        private readonly IStackModel _stackModel;
        private readonly IAnalysisCaptureVM _captureVM;

        private int _timeToWaitInBufferingMilliseconds = 1000;

        private bool _enabled;
        private bool _isDisposed;
        /// <summary>
        /// Replaced by a new source on each switch to enabled; cancelling it stops the loop that
        /// was started with its token.
        /// </summary>
        private CancellationTokenSource _actionTaskCts = null!;
        private int _completedOpens;
        private int _completedCaptures;

        #endregion

        public MixedCaptureAndPlaybackTestingVM(
            ICaptureModel captureModel,
            IActiveCaptureModel activeCaptureModel,
            IWorkModel workModel,
            ManualTriggerModel manualTriggerModel,
            IStackModel stackModel,
            IAnalysisCaptureVM captureVM)
        {
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _manualTriggerModel = manualTriggerModel ?? throw new ArgumentNullException(nameof(manualTriggerModel));
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
            _captureVM = captureVM ?? throw new ArgumentNullException(nameof(captureVM));
        }


        public int TimeToWaitInBufferingMilliseconds
        {
            get => _timeToWaitInBufferingMilliseconds;
            set => this.RaiseAndSetIfChanged(ref _timeToWaitInBufferingMilliseconds, value);
        }

        /// <summary>
        /// Read again on every pass of the loop, so a change takes effect on the next pass.
        /// </summary>
        public int NumberOfCaptures { get; set; }
        public int NumberOfPlaybackOpenTakes { get; set; }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                this.RaiseAndSetIfChanged(ref _enabled, value);
                if (!value)
                {
                    _actionTaskCts.Cancel();
                    return;
                }

                // Counters restart at zero so they count only the run that is starting now.
                CompletedCaptures = 0;
                CompletedOpens = 0;

                _actionTaskCts = new CancellationTokenSource();
                // Failures of the loop go to the OnError handler, which shows a dialog and logs
                // the exception.
                Task.Run(async () => { await PerformActions(_actionTaskCts.Token); }, _actionTaskCts.Token)
                    .OnError(e =>
                    {
                        MessageDialog.Current.ShowErrorDialog("Mixed mode stress testing failed", "Mixed mode stress testing failed due to unknown error");
                        Log.VM.Error(e, "Action task failed");
                    });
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
        /// Each pass runs NumberOfCaptures captures, then NumberOfPlaybackOpenTakes opens, then
        /// waits 100 ms; with 2 and 3, a pass does two captures and then three opens. Cancellation
        /// is noticed at the top of the loop or inside a token-aware delay.
        /// </summary>
        private async Task PerformActions(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // captures
                for (var i = 0; i < NumberOfCaptures; i++)
                {

                    // An offline model is first armed through the capture VM's command and then
                    // put into buffering.
                    if (_captureModel.CurrentState.Latest() == CaptureModelState.Offline)
                    {
                        _captureVM.ToggleArmCommand.Execute(null);
                        await _captureModel.StartBufferingAsync();
                    }

                    // Buffering is polled up to five times, one second apart, and the trigger
                    // fires at the first match. If the state turns Buffering at the third check,
                    // the trigger fires after about two seconds; if it never does, the capture is
                    // still counted.
                    for (var j = 0; j < 5; j++)
                    {
                        if (_captureModel.CurrentState.Latest() == CaptureModelState.Buffering)
                        {
                            _manualTriggerModel.Execute();
                            break;
                        }
                        await Task.Delay(TimeSpan.s(1), token);
                    }
                    // The loop waits a second, then waits for active captures to finish and for
                    // the state to leave Recording before counting the capture.
                    await Task.Delay(TimeSpan.s(1), token);
                    await _activeCaptureModel.WaitForCapturesToFinishAsync();
                    
                    while (_captureModel.CurrentState.Latest() == CaptureModelState.Recording)
                    {
                        await Task.Delay(TimeSpan.s(1), token);
                    }

                    ++CompletedCaptures;
                }

                // playback 
                for (var i = 0; i < NumberOfPlaybackOpenTakes; i++)
                {
                    try
                    {
                        await _workModel.OpenTakeAsync(ViewPort.ViewA, _stackModel.StackTakes.Items.GetRandomElement());
                        ++CompletedOpens;
                    }
                    catch (Exception)
                    {
                        MessageDialog.Current.ShowErrorDialog("Open take failed", "Open take failed failed due to an unknown error.");
                        // Rethrowing ends PerformActions, so the task faults and the OnError
                        // handler also runs.
                        throw;
                    }
                }

                await Task.Delay(TimeSpan.ms(100), token);
            }
        }

        public void Dispose()
        {
            if(_isDisposed) return;
            try
            {
                // Only cancels: the running loop stops at its next delay or at its next check of
                // the token.
                _actionTaskCts?.Cancel();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }

    /// <summary>
    /// Wraps a repeating timer whose ticks invoke the given callback; Enabled and
    /// IntervalMilliseconds both go through UpdateTimer, so the timer always reflects the latest
    /// values.
    /// </summary>
    private sealed class IntervalBasedStressTestingActionVM : ReactiveObject, IIntervalBasedStressTestingActionVM
    {
        #region Fields

        private readonly Action<IPrecisionClock> _onTimerElapsed;

        private int _intervalMilliseconds = 1000;
        private bool _enabled;
        private System.Timers.Timer _captureTimer = null!;
        private bool _isDisposed;
        /// <summary>
        /// Created on the first tick, shared by all later ticks, and disposed with the view model.
        /// </summary>
        private PrecisionClockSystemClock? _clock;

        #endregion


        public IntervalBasedStressTestingActionVM(Action<IPrecisionClock> onTimerElapsed)
        {
            _onTimerElapsed = onTimerElapsed ?? throw new ArgumentNullException(nameof(onTimerElapsed));
        }

        public int IntervalMilliseconds
        {
            get => _intervalMilliseconds;
            set
            {
                this.RaiseAndSetIfChanged(ref _intervalMilliseconds, value);
                // A value of zero or less makes the Timer's Interval setter throw
                // ArgumentException after the property has already changed.
                UpdateTimer(value);
            }
        }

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
            if(_isDisposed) return;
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

        private void CaptureTimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            // Elapsed runs on a thread-pool thread, and because AutoReset defaults to true the
            // ticks repeat every interval, so a slow callback can overlap the next tick.
            _clock ??= new PrecisionClockSystemClock();
            _onTimerElapsed(_clock);
        }

        private void UpdateTimer(int milliseconds)
        {
            // The timer is created on the first change to Enabled or IntervalMilliseconds.
            if (_captureTimer == null!)
            {
                _captureTimer = new System.Timers.Timer();
                _captureTimer.Elapsed += CaptureTimerOnElapsed;
            }

            // The conversion returns the same number as a double, for example 250 becomes 250.0.
            _captureTimer.Interval = TimeSpan.FromMilliseconds(milliseconds).TotalMilliseconds;
            // Writing false stops the timer; writing true starts it or keeps it running with the
            // new interval.
            _captureTimer.Enabled = Enabled;
        }
    }

    #endregion
}
