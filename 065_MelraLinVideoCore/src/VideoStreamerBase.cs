/*
 * Drives a video source through open, start, stop and close with an awaitable state machine
 * configured for three states, Idle, Open and Playback, and hands the device work to four abstract
 * hooks that subclasses implement. Each public async call holds one async lock while firing its
 * trigger. Every state change, including the transient Connect, Grab, Grabstop and Disconnect
 * states pushed just before each hook runs, is published through a behavior subject exposed as
 * CurrentState and logged when it differs from the last. When a hook fails, the streamer logs,
 * fires a Close or Stop trigger without awaiting it, and rethrows.
 */
#region

using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Time;
using MelraLin.Utils.Utils;
using LiquidState;
using LiquidState.Awaitable;
using LiquidState.Awaitable.Core;
using LiquidState.Core;
using MotionCatalyst.Logging;
using Nito.AsyncEx;

#endregion

namespace MelraLin.Video.Core
{
    public abstract class VideoStreamerBase : IVideoSourceStreamer
    {
        /// <summary>
        /// Given to subclasses for building their clock; the base only checks it for null.
        /// </summary>
        protected readonly IPrecisionClockFactory ClockFactory;

        private readonly ParameterizedTrigger<StreamerTrigger, OpenParams> _openTrigger;

        /// <summary>
        /// An async-compatible lock so callers can await it; Dispose does not take it.
        /// </summary>
        private readonly AsyncLock _syncRoot = new();

        private readonly ParameterizedTrigger<StreamerTrigger, StartParams> _startTrigger;

        private readonly IAwaitableStateMachine<StreamerState, StreamerTrigger> _stateMachine;

        /// <summary>
        /// Keeps the latest state so a new subscriber receives it at once; it starts with the
        /// machine's initial Idle.
        /// </summary>
        private readonly BehaviorSubject<StreamerState> _currentState;

        private readonly CompositeDisposable _subscriptions = new();

        private bool _isDisposed;

        /// <summary>
        /// Builds the machine first through the private constructor, then checks the arguments and
        /// calls AssertInitialized on the initializer, so a missing dependency throws before the
        /// streamer is used.
        /// </summary>
        protected VideoStreamerBase(VideoSourceIdentifier videoSourceIdentifier, IHardwareSystemInitializer initializer,
                                    IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier,
                                        VideoSourceAddress> connectivityService, IPrecisionClockFactory clockFactory,
                                    bool closeCameraOnDisconnect)
            : this(videoSourceIdentifier)
        {
            if (initializer is null)
            {
                throw new ArgumentNullException(nameof(initializer));
            }

            if (connectivityService is null)
            {
                throw new ArgumentNullException(nameof(connectivityService));
            }

            ClockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
            CloseCameraOnDisconnect = closeCameraOnDisconnect;

            initializer.AssertInitialized();
        }

        /// <summary>
        /// From Idle, Open moves to Open through the open hook and Close is ignored; from Open,
        /// Start moves to Playback and Close returns to Idle; Playback accepts Start again as a
        /// restart and Stop returns to Open. Entering Idle runs the close hook and leaving Playback
        /// runs the stop hook.
        /// </summary>
        private VideoStreamerBase(VideoSourceIdentifier videoSourceIdentifier)
        {
            VideoSourceIdentifier = videoSourceIdentifier;

            AwaitableConfiguration<StreamerState, StreamerTrigger> stateMachineConfiguration =
                StateMachineFactory.CreateAwaitableConfiguration<StreamerState, StreamerTrigger>();

            _startTrigger = stateMachineConfiguration.SetTriggerParameter<StartParams>(StreamerTrigger.Start);
            _openTrigger = stateMachineConfiguration.SetTriggerParameter<OpenParams>(StreamerTrigger.Open);

            stateMachineConfiguration.ForState(StreamerState.Idle)
                .OnEntry(InternalHandleClose)
                .Permit(_openTrigger, StreamerState.Open, InternalHandleOpen)
                .Ignore(StreamerTrigger.Close);

            stateMachineConfiguration.ForState(StreamerState.Open)
                .Permit(_startTrigger, StreamerState.Playback, InternalHandleStart)
                .Permit(StreamerTrigger.Close, StreamerState.Idle)
                .Ignore(StreamerTrigger.Open);

            stateMachineConfiguration.ForState(StreamerState.Playback)
                .OnExit(InternalHandleStop)
                .PermitReentry(_startTrigger, InternalHandleStart)
                .Permit(StreamerTrigger.Stop, StreamerState.Open);

            // The machine starts in Idle and runs its actions on the default task scheduler.
            _stateMachine = new ScheduledAwaitableStateMachine<StreamerState, StreamerTrigger>(StreamerState.Idle,
                stateMachineConfiguration, TaskScheduler.Default);

            _currentState = new BehaviorSubject<StreamerState>(_stateMachine.CurrentState);

            // Each executed transition republishes the machine's resulting state through the
            // subject.
            _stateMachine.TransitionExecuted += HandleTransitionExecuted;

            // Pairs each state with the one before it so the log shows the change.
            _subscriptions.Add(
                CurrentState.PairWithPrevious().Subscribe(LogState));
        }

        public bool CloseCameraOnDisconnect { get; }

        public INonBlockingObservable<StreamerState> CurrentState => _currentState.CastToNonBlocking();
        public VideoSourceIdentifier VideoSourceIdentifier { get; }

        public abstract IPrecisionClock Clock { get; }
        public abstract IRef<IVideoSinkPool> CreateVideoSinkPool(TimeSpan videoBufferLength);
        public abstract IVideoSourceConfigurator GetConfig();
        public abstract VideoStreamerStatistics? GetStatistics();

        /// <summary>
        /// Fires Close under the lock; in Idle it is ignored, from Open it returns to Idle and runs
        /// the close hook.
        /// </summary>
        public async Task CloseAsync()
        {
            using (await _syncRoot.LockAsync())
            {
                await CloseInternalAsync();
            }
        }

        /// <summary>
        /// Stops, then closes, blocking on each and discarding any error, then forces the published
        /// state to Idle, unhooks the transition handler and disposes the subject and
        /// subscriptions.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                try
                {
                    StopInternalAsync().Wait();
                    CloseInternalAsync().Wait();
                }
                catch
                {
                }

                // Pushed even if closing failed, so observers see Idle as the last state before
                // the subject ends.
                GoToNextState(StreamerState.Idle);

                // Unhooked before the subject is disposed so later transitions stop calling
                // GoToNextState; its disposed check covers any already running.
                _stateMachine.TransitionExecuted -= HandleTransitionExecuted;

                _currentState.Dispose();

                try
                {
                    _subscriptions.Dispose();
                }
                catch (Exception x)
                {
                    Log.Video.Warn(x);
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// From Idle this moves to Open through the open hook; in Open a second Open is ignored.
        /// </summary>
        public async Task OpenAsync(VideoSource videoSource)
        {
            using (await _syncRoot.LockAsync())
            {
                await _stateMachine.FireAsync(_openTrigger, new OpenParams
                {
                    VideoSource = videoSource
                });
            }
        }

        public async Task StartAsync(TimeSpan bufferDuration, IRef<IVideoSinkPool> videoSink)
        {
            // Checked before taking the lock so a null sink fails without waiting on other calls.
            if (videoSink is null)
            {
                throw new ArgumentNullException(nameof(videoSink));
            }

            using (await _syncRoot.LockAsync())
            {
                // From Open this starts playback; in Playback it runs the start hook again with
                // the new duration and sink.
                await _stateMachine.FireAsync(_startTrigger, new StartParams
                {
                    BufferDuration = bufferDuration,
                    VideoSink = videoSink
                });
            }
        }

        public async Task StopAsync()
        {
            using (await _syncRoot.LockAsync().ConfigureAwait(false))
            {
                await StopInternalAsync();
            }
        }

        /// <summary>
        /// Shared by StopAsync and Dispose; from Playback it moves to Open, running the stop hook
        /// on exit.
        /// </summary>
        private Task StopInternalAsync()
        {
            return _stateMachine.FireAsync(StreamerTrigger.Stop);
        }

        private Task CloseInternalAsync()
        {
            return _stateMachine.FireAsync(StreamerTrigger.Close);
        }

        private void HandleTransitionExecuted(TransitionExecutedEventArgs<StreamerState, StreamerTrigger>
                                                  transitionExecutedEventArgs)
        {
            GoToNextState(transitionExecutedEventArgs.CurrentState);
        }

        /// <summary>
        /// Runs on each entry to Idle: publishes Disconnect, then awaits the subclass close hook.
        /// </summary>
        private async Task InternalHandleClose(Transition<StreamerState, StreamerTrigger> transition)
        {
            try
            {
                GoToNextState(StreamerState.Disconnect);
                await HandleCloseAsync();
            }
            catch (Exception x)
            {
                Log.Video.Warn(x, $"Failed {VideoSourceIdentifier}");
                // Close is fired without awaiting it; the empty continuation does nothing, and
                // throw passes the original error on to the caller.
                CloseInternalAsync().GetAwaiter().OnCompleted(() =>
                                                              {
                                                              });
                throw;
            }
        }

        private async Task InternalHandleOpen(Transition<StreamerState, StreamerTrigger> transition,
                                              OpenParams openParams)
        {
            try
            {
                // Observers see Connect while the open hook runs, then Open from the transition
                // handler, giving the sequence Idle, Connect, Open.
                GoToNextState(StreamerState.Connect);
                await HandleOpenAsync(openParams.VideoSource);
            }
            catch (Exception x)
            {
                Log.Video.Warn(x, $"Failed {VideoSourceIdentifier}");
                CloseInternalAsync().GetAwaiter().OnCompleted(() =>
                                                              {
                                                              });
                throw;
            }
        }

        private async Task InternalHandleStart(Transition<StreamerState, StreamerTrigger> transition,
                                               StartParams startParams)
        {
            if (startParams.VideoSink is null)
            {
                throw new ArgumentNullException(nameof(startParams.VideoSink));
            }

            try
            {
                // A first start shows Open, Grab, Playback; a restart pushes Grab again before the
                // hook runs.
                GoToNextState(StreamerState.Grab);
                await HandleStartAsync(startParams.BufferDuration, startParams.VideoSink);
            }
            catch (Exception x)
            {
                Log.Video.Warn(x, $"Failed {VideoSourceIdentifier}");
                // A failed start fires Stop rather than Close; from Playback, Stop leads to Open.
                StopInternalAsync().GetAwaiter().OnCompleted(() =>
                                                             {
                                                             });
                throw;
            }
        }

        /// <summary>
        /// Exit action of Playback: publishes Grabstop, then awaits the subclass stop hook.
        /// </summary>
        private async Task InternalHandleStop(Transition<StreamerState, StreamerTrigger> transition)
        {
            try
            {
                GoToNextState(StreamerState.Grabstop);
                await HandleStopAsync();
            }
            catch (Exception x)
            {
                Log.Video.Warn(x, $"Failed {VideoSourceIdentifier}");
                // A failed stop fires Close, which from Open returns to Idle and runs the close
                // hook.
                CloseInternalAsync().GetAwaiter().OnCompleted(() =>
                                                              {
                                                              });
                throw;
            }
        }

        /// <summary>
        /// Any exception from these hooks is logged, fires the fallback trigger and is rethrown to
        /// the public caller.
        /// </summary>
        protected abstract Task HandleCloseAsync();
        protected abstract Task HandleOpenAsync(VideoSource videoSource);
        protected abstract Task HandleStartAsync(TimeSpan bufferDuration, IRef<IVideoSinkPool> videoSinkRef);
        protected abstract Task HandleStopAsync();

        /// <summary>
        /// Locks on the subject and skips it once disposed, because OnNext on a disposed
        /// BehaviorSubject throws and transitions can still arrive during Dispose.
        /// </summary>
        private void GoToNextState(StreamerState state)
        {
            lock (_currentState)
            {
                if (_currentState.IsDisposed)
                {
                    return;
                }

                _currentState.OnNext(state);
            }
        }

        private void LogState((StreamerState, StreamerState) stateChange)
        {
            // Equal pairs, such as the Idle pushed by Dispose when the machine is already Idle,
            // are not logged.
            if (stateChange.Item1 == stateChange.Item2)
            {
                return;
            }

            Log.Video.Debug($"{stateChange.Item1} => {stateChange.Item2}, {VideoSourceIdentifier}");
        }

        private struct OpenParams
        {
            public VideoSource VideoSource;
        }

        /// <summary>
        /// Carried by the Start trigger to InternalHandleStart.
        /// </summary>
        private struct StartParams
        {
            public TimeSpan BufferDuration;

            public IRef<IVideoSinkPool> VideoSink;
        }
    }
}
