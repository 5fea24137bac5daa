/*
 * Maps each player update to a TimeLineState of Stop, Pause or Start and publishes it. Process
 * writes into a private observable property, and the public State follows that property through
 * FreezeBy with the enable subject, dropping consecutive repeats. A reset event marks Process as
 * running so Dispose can wait up to two seconds for a call in progress before disposing both
 * properties.
 */
namespace MelraLin.TimeLine
{
    using System;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using MelraLin.Logging;
    using MelraLin.Utils;
    using MelraLin.Utils.Attributes;
    using MelraLin.Utils.Extensions;
    using MelraLin.Utils.Rx;

    [ObsoleteWarning("Use new TimeLineStateObserver2")]
    public sealed class TimeLineStateObserver : ITimeLineStateObserver
    {
        private readonly TimeSpan _timeout = new TimeSpan(0, 0, 2);

        private readonly ILog _logger = LogManager.GetLogger<TimeLineStateObserver>();

        /// <summary>
        /// Starts enabled; Enabled reads and pushes its latest value.
        /// </summary>
        private readonly BehaviorSubject<bool> _enableSubject = new BehaviorSubject<bool>(true);

        /// <summary>
        /// Starts unset; Process resets it on entry and sets it in finally, so Dispose's wait ends
        /// once no call is running and at least one has finished.
        /// </summary>
        private readonly ManualResetEventSlim _internalStateInUse = new ManualResetEventSlim(false);

        private readonly ObservableProperty<TimeLineState> _internalState;

        private readonly SubscribeObservableProperty<TimeLineState> _state;

        private bool _isDisposed;

        public TimeLineStateObserver(ITimeLine timeLine)
        {
            TimeLine = timeLine ?? throw new ArgumentNullException(nameof(timeLine));

            _internalState = new ObservableProperty<TimeLineState>(new TimeLineState(TimeSpan.Zero, TimeLinePlayerStateCallbackType.Stop));
            var frozenState = _internalState.FreezeBy(_enableSubject);
            // The public property starts from the internal Stop-at-zero value and then follows the
            // frozen stream.
            _state = new SubscribeObservableProperty<TimeLineState>(_internalState.Value, frozenState.DistinctUntilChanged());
        }

        public Clamp ClampGlobal { get; set; }

        public Clamp ClampLocal { get; set; }

        public bool Enabled
        {
            get { return _enableSubject.Value; }
            set { _enableSubject.OnNext(value); }
        }

        public TimeSpan NotifyBeforeTime { get; set; }

        public IObservableProperty<TimeLineState> State
        {
            get { return _state; }
        }

        public ITimeLine TimeLine { get; }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // On timeout the error is logged and disposal goes ahead anyway.
                if (!_internalStateInUse.Wait(_timeout))
                {
                    _logger.Error("TimeLineStateObserver.Dispose(): Timeout while waiting for _internalState");
                }

                _internalState.Dispose();
                _state.Dispose();
            }
            finally
            {
                // Set in finally so a Dispose that throws still marks the instance disposed and
                // later calls return early.
                _isDisposed = true;
            }
        }

        public void Process(TimeLinePlayerUpdate update)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("TimeLineStateObserver.Process(): This instane has been disposed");
            }

            try
            {
                _internalStateInUse.Reset();

                // Scales the notice span by playback rate and truncates ticks toward zero, e.g. 2
                // s at rate 1.5 gives 3 s, and at rate 0.5 gives 1 s.
                var notifyBefore = TimeSpan.FromTicks((long)(NotifyBeforeTime.Ticks * update.Rate));

                {
                    var playerState = update.State;
                    switch (playerState)
                    {
                        case TimeLinePlayerState.Stopped:
                            _internalState.Value = new TimeLineState(update.TimeLineSelfPos, TimeLinePlayerStateCallbackType.Stop);
                            return;

                        case TimeLinePlayerState.Paused:
                            _internalState.Value = new TimeLineState(update.TimeLineSelfPos, TimeLinePlayerStateCallbackType.Pause);
                            return;

                        case TimeLinePlayerState.Started:
                            // Start wins whenever the root position is past the root start or no
                            // more than notifyBefore before it; with start 10 s and notice 1 s,
                            // position 9.5 s gives Start.
                            var notAfterStart = update.TimeLineRootPos <= update.TimeLineRootStart;
                            var afterStart = update.TimeLineRootPos > update.TimeLineRootStart;
                            var withinStartNotice = update.TimeLineRootPos >= update.TimeLineRootStart - notifyBefore;

                            if (afterStart || (notAfterStart && withinStartNotice))
                            {
                                _internalState.Value = new TimeLineState(update.TimeLineSelfPos, TimeLinePlayerStateCallbackType.Start);
                                return;
                            }

                            // Checked only for positions before the start notice window: Stop when
                            // past the root end or inside the notice span before it, while a
                            // position exactly at the end falls through to Pause.
                            var afterEnd = update.TimeLineRootPos > update.TimeLineRootEnd;
                            var beforeEnd = update.TimeLineRootPos < update.TimeLineRootEnd;
                            var withinEndNotice = update.TimeLineRootPos >= update.TimeLineRootEnd - notifyBefore;

                            if (afterEnd || (beforeEnd && withinEndNotice))
                            {
                                _internalState.Value = new TimeLineState(update.TimeLineSelfPos, TimeLinePlayerStateCallbackType.Stop);
                                return;
                            }

                            _internalState.Value = new TimeLineState(update.TimeLineSelfPos, TimeLinePlayerStateCallbackType.Pause);
                            return;

                        default:
                            // Unknown enum values throw; the finally block still sets the event.
                            throw new ArgumentOutOfRangeException(nameof(update.State));
                    }
                }
            }
            finally
            {
                _internalStateInUse.Set();
            }
        }
    }
}
