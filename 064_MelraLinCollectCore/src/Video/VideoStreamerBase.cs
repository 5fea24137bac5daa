/*
 * Drives a camera streamer through Closed, Open and Started states with an awaitable state
 * machine, leaving the device work to four abstract Handle*Async hooks. The public OpenAsync,
 * StartAsync, StopAsync and CloseAsync each take an async lock and fire a trigger, so only one
 * transition runs at a time. Handlers publish intermediate states such as Opening, Starting,
 * Stopping and Closing into a BehaviorSubject, and the machine's TransitionExecuted event
 * publishes the settled state; CurrentState exposes this and each change is logged. Open must
 * precede Start, and Stop returns Started to Open. When a hook fails, the handler logs, fires a
 * recovering Close or Stop without awaiting it, and rethrows.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using LiquidState;
using LiquidState.Awaitable;
using MotionCatalyst.Logging;
using Nito.AsyncEx;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.Video
{
    public abstract class VideoStreamerBase : IVideoSourceStreamer
    {
        protected readonly IPrecisionClockFactory ClockFactory;
        protected readonly IPrecisionTimerFactory TimerFactory;

        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private readonly AsyncLock _syncRoot = new AsyncLock();
        private readonly ParameterizedTrigger<StreamerTrigger, StartParams> _startTrigger;
        private readonly ParameterizedTrigger<StreamerTrigger, OpenParams> _openTrigger;
        private readonly ScheduledAwaitableStateMachine<StreamerState, StreamerTrigger> _stateMachine;
        private readonly BehaviorSubject<StreamerState> _currentState;
        /// <summary>
        /// Stores the nullable pixel format as an int, with -1 meaning null, so it can be read and
        /// written with Volatile across threads.
        /// </summary>
        private int _activePixelFormat = -1;
        private Boolean _isDisposed;
        private readonly ISCLogger _logger;
        /// <summary>
        /// Set by InternalHandleStart to mark that the buffer pool reference passed to StartAsync
        /// now belongs to the start hook.
        /// </summary>
        private Boolean _startHandedOver;

        public abstract IPrecisionClock Clock { get; }
        public abstract Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength);
        public abstract IVideoSourceConfigurator GetConfig();
        public abstract VideoStreamerStatistics? GetStatistics();

        /// <summary>
        /// Chains to the private constructor first, so the logger and state machine are built
        /// before the arguments are checked. The initializer is asserted last, after all fields are
        /// assigned.
        /// </summary>
        protected VideoStreamerBase(VideoSourceIdentifier videoSourceIdentifier, IHardwareSystemInitializer initializer, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, Boolean closeCameraOnDisconnect) : this(videoSourceIdentifier)
        {
            ArgumentNullException.ThrowIfNull(initializer);
            ArgumentNullException.ThrowIfNull(clockFactory);
            ArgumentNullException.ThrowIfNull(timerFactory);

            ClockFactory = clockFactory;
            TimerFactory = timerFactory;
            CloseCameraOnDisconnect = closeCameraOnDisconnect;

            initializer.AssertInitialized();
        }

        public Boolean CloseCameraOnDisconnect { get; }
        public INonBlockingObservable<StreamerState> CurrentState => _currentState.CastToNonBlocking();
        public VideoSourceIdentifier VideoSourceIdentifier { get; }
        public ImagePixelFormatEnum? ActivePixelFormat
        {
            get
            {
                int pixelFormat = Volatile.Read(ref _activePixelFormat);

                // A negative value means no active format. For example, a stored 3 returns
                // (ImagePixelFormatEnum)3, and a stored -1 returns null.
                return pixelFormat >= 0
                    ? (ImagePixelFormatEnum)pixelFormat
                    : (ImagePixelFormatEnum?)null;
            }
            set
            {
                Volatile.Write(ref _activePixelFormat, value == null ? -1 : (int)value);
            }
        }

        public async Task CloseAsync()
        {
            using (await _syncRoot.LockAsync())
            {
                await CloseInternalAsync();
            }
        }

        public virtual void Dispose()
        {
            // Repeated calls return at once. The finally below marks disposal even if cleanup
            // throws, so later calls still skip.
            if (_isDisposed) return;

            try
            {
                try
                {
                    // Stop runs before Close because Started permits only Stop and Start, so Close
                    // has to come from Open. Both block synchronously and do not take _syncRoot.
                    StopInternalAsync().Wait();
                    CloseInternalAsync().Wait();
                }
                catch
                {
                    // Swallow all exceptions. We made our best effort.
                }
                // Publishes Closed even when the stop or close above threw, so observers see a
                // final state before the subject is disposed.
                GoToNextState(StreamerState.Closed);

                _stateMachine.TransitionExecuted -= HandleTransitionExecuted;

                // Takes the same lock as GoToNextState, so no OnNext can run on the subject while
                // it is being disposed.
                lock (_currentState)
                    _currentState.Dispose();
                try
                {
                    _subscriptions.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Warn(e);
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public async Task OpenAsync(VideoSource videoSource)
        {
            using (await _syncRoot.LockAsync())
                await _stateMachine.FireAsync(_openTrigger, new OpenParams
                {
                    VideoSource = videoSource
                });
        }

        public async Task StartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolBuffering)
        {
            using (await _syncRoot.LockAsync())
            {
                // Reset before firing. If InternalHandleStart never runs, the finally disposes the
                // pool reference, so the caller hands ownership to this method either way.
                _startHandedOver = false;
                try
                {
                    await _stateMachine.FireAsync(_startTrigger, new StartParams
                    {
                        BufferDuration = bufferDuration,
                        VideoBufferPool = videoBufferPoolBuffering
                    });
                }
                finally
                {
                    if (!_startHandedOver)
                        videoBufferPoolBuffering.Dispose();
                }
            }
        }

        public async Task StopAsync()
        {
            // The only public entry point that awaits the lock with ConfigureAwait(false).
            using (await _syncRoot.LockAsync().ConfigureAwait(false))
                await StopInternalAsync();
        }

        private Task StopInternalAsync()
        {
            return _stateMachine.FireAsync(StreamerTrigger.Stop);
        }

        private Task CloseInternalAsync()
        {
            return _stateMachine.FireAsync(StreamerTrigger.Close);
        }

        /// <summary>
        /// Carries the open argument through the parameterized Open trigger into
        /// InternalHandleOpen.
        /// </summary>
        private readonly struct OpenParams
        {
            public VideoSource VideoSource { get; init; }
        }

        private readonly struct StartParams
        {
            public TimeSpan BufferDuration { get; init; }

            public Ref<IVideoBufferPool> VideoBufferPool { get; init; }
        }

        private VideoStreamerBase(VideoSourceIdentifier videoSourceIdentifier)
        {
            _logger = Log.Video.CreatePrefixedLogger(videoSourceIdentifier.ToString());

            VideoSourceIdentifier = videoSourceIdentifier;

            // Closed accepts only Open and ignores Close; Open accepts Start or Close and ignores
            // Open; Started re-enters on Start and goes back to Open on Stop. Entering Closed runs
            // the close hook, and leaving Started runs the stop hook.
            var config = StateMachineFactory.CreateAwaitableConfiguration<StreamerState, StreamerTrigger>();
            _startTrigger = config.SetTriggerParameter<StartParams>(StreamerTrigger.Start);
            _openTrigger = config.SetTriggerParameter<OpenParams>(StreamerTrigger.Open);
            config.ForState(StreamerState.Closed)
                .OnEntry(InternalHandleClose)
                .Permit(_openTrigger, StreamerState.Open, InternalHandleOpen)
                .Ignore(StreamerTrigger.Close);
            config.ForState(StreamerState.Open)
                .Permit(_startTrigger, StreamerState.Started, InternalHandleStart)
                .Permit(StreamerTrigger.Close, StreamerState.Closed)
                .Ignore(StreamerTrigger.Open);
            config.ForState(StreamerState.Started)
                .OnExit(InternalHandleStop)
                .PermitReentry(_startTrigger, InternalHandleStart)
                .Permit(StreamerTrigger.Stop, StreamerState.Open);

            _stateMachine =
                new ScheduledAwaitableStateMachine<StreamerState, StreamerTrigger>(StreamerState.Closed, config, TaskScheduler.Default);
            // Seeded with the machine's starting state, Closed, so a new subscriber gets a value
            // at once.
            _currentState = new BehaviorSubject<StreamerState>(_stateMachine.CurrentState);
            _stateMachine.TransitionExecuted += HandleTransitionExecuted;
            // Pairs each state with the one before it for logging; the subscription lives in
            // _subscriptions and ends in Dispose.
            _subscriptions.Add(CurrentState.PairWithPrevious().Subscribe(LogState));
        }

        private void HandleTransitionExecuted(
            TransitionExecutedEventArgs<StreamerState, StreamerTrigger> transitionExecutedEventArgs)
        {
            // Runs after a transition completes and publishes the settled state, which replaces
            // the intermediate state a handler published.
            GoToNextState(transitionExecutedEventArgs.CurrentState);
        }

        private async Task InternalHandleClose(
            Transition<StreamerState, StreamerTrigger> transition)
        {
            try
            {
                // Closing is published and the pixel format cleared before the hook is awaited, so
                // observers see the close begin before the device work.
                GoToNextState(StreamerState.Closing);
                ActivePixelFormat = null;
                await HandleCloseAsync();
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, $"Failed {VideoSourceIdentifier}");

                // Fires Close without awaiting it; the empty continuation only attaches to the
                // task. The original exception is then rethrown to the caller.
                CloseInternalAsync().GetAwaiter().OnCompleted(() => { });
                throw;
            }
        }

        private async Task InternalHandleOpen(Transition<StreamerState, StreamerTrigger> transition,
            OpenParams openParams)
        {
            try
            {
                GoToNextState(StreamerState.Opening);
                await HandleOpenAsync(openParams.VideoSource);
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, $"Failed {VideoSourceIdentifier}");

                // A failed open logs, fires a Close without awaiting it, then rethrows.
                CloseInternalAsync().GetAwaiter().OnCompleted(() => { });
                throw;
            }
        }

        private async Task InternalHandleStart(Transition<StreamerState, StreamerTrigger> transition,
            StartParams startParams)
        {
            // Set before anything can throw, so StartAsync never disposes the pool once this
            // handler is reached; the hook, failing or not, owns it from here.
            _startHandedOver = true;
            try
            {
                GoToNextState(StreamerState.Starting);
                await HandleStartAsync(startParams.BufferDuration, startParams.VideoBufferPool);
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, $"Failed {VideoSourceIdentifier}");

                // A start from Open that fails republishes Open, because the observable last
                // showed Starting. A failed re-entry from Started fires Stop instead to leave
                // Started.
                if (transition.Source == StreamerState.Open)
                    GoToNextState(StreamerState.Open);
                else
                    StopInternalAsync().GetAwaiter().OnCompleted(() => { });
                throw;
            }
        }

        private async Task InternalHandleStop(Transition<StreamerState, StreamerTrigger> transition)
        {
            try
            {
                GoToNextState(StreamerState.Stopping);
                await HandleStopAsync();
            }
            catch (Exception exception)
            {
                _logger.Warn(exception, $"Failed {VideoSourceIdentifier}");

                // A failed stop falls back to firing Close without awaiting it, then rethrows.
                CloseInternalAsync().GetAwaiter().OnCompleted(() => { });
                throw;
            }
        }

        private void GoToNextState(StreamerState state)
        {
            lock (_currentState)
            {
                // Publishes nothing once Dispose has disposed the subject, so transitions that
                // finish late do not raise on it.
                if (_currentState.IsDisposed)
                    return;

                _currentState.OnNext(state);
            }
        }

        protected abstract Task HandleCloseAsync();

        protected abstract Task HandleOpenAsync(VideoSource videoSource);

        /// <summary>
        /// The hook receives ownership of the pool reference.
        /// </summary>
        protected abstract Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef);

        protected abstract Task HandleStopAsync();

        private void LogState((StreamerState previous, StreamerState current) stateChange)
        {
            // Skips repeats. For example, when Dispose publishes Closed after the machine has
            // already reached Closed, nothing is logged.
            if (stateChange.previous == stateChange.current)
                return;

            _logger.Debug($"{stateChange.previous} => {stateChange.current}, {VideoSourceIdentifier}");
        }
    }
}
