// Stand-in for LiquidState: an awaitable state machine whose triggers are queued and run one at a
// time on the given TaskScheduler. A transition runs the exit handler of the current state, the
// trigger's handler and the entry handler of the next state (a reentry runs all three too); the
// state changes only when all of them succeed, then TransitionExecuted is raised. A handler's
// exception faults the FireAsync task and leaves the state as it was. A trigger that may be fired
// from inside a handler is queued after the running one.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LiquidState.Awaitable.Core;
using LiquidState.Core;

namespace LiquidState.Awaitable
{
    public class ScheduledAwaitableStateMachine<TState, TTrigger> : IAwaitableStateMachine<TState, TTrigger>
    {
        private readonly AwaitableConfiguration<TState, TTrigger> _configuration;
        private readonly TaskScheduler _scheduler;
        private readonly Queue<(TTrigger Trigger, bool HasArgument, Type ArgumentType, object Argument, TaskCompletionSource<bool> Done)> _queue =
            new Queue<(TTrigger, bool, Type, object, TaskCompletionSource<bool>)>();
        private bool _running;
        private readonly object _stateLock = new object();
        private TState _currentState;

        public ScheduledAwaitableStateMachine(TState initialState, AwaitableConfiguration<TState, TTrigger> configuration,
            TaskScheduler scheduler)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _scheduler = scheduler ?? TaskScheduler.Default;
            if (!configuration.States.ContainsKey(initialState))
            {
                throw new InvalidOperationException($"No configuration for the initial state {initialState}.");
            }
            _currentState = initialState;
        }

        public TState CurrentState
        {
            get { lock (_stateLock) return _currentState; }
        }

        public event Action<TransitionExecutedEventArgs<TState, TTrigger>> TransitionExecuted;
        public event Action<UnhandledTriggerEventArgs<TState, TTrigger>> UnhandledTrigger;
        public event Action<InvalidStateEventArgs<TState, TTrigger>> InvalidState;

        public Task FireAsync(TTrigger trigger)
            => Enqueue(trigger, false, null, null);

        public Task FireAsync<TArgument>(ParameterizedTrigger<TTrigger, TArgument> parameterizedTrigger, TArgument argument)
        {
            if (parameterizedTrigger == null) throw new ArgumentNullException(nameof(parameterizedTrigger));
            return Enqueue(parameterizedTrigger.Trigger, true, typeof(TArgument), argument);
        }

        private Task Enqueue(TTrigger trigger, bool hasArgument, Type argumentType, object argument)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool start;
            lock (_queue)
            {
                _queue.Enqueue((trigger, hasArgument, argumentType, argument, done));
                start = !_running;
                _running = true;
            }

            if (start)
            {
                Task.Factory.StartNew(RunQueueAsync, CancellationToken.None, TaskCreationOptions.DenyChildAttach, _scheduler).Unwrap();
            }

            return done.Task;
        }

        private async Task RunQueueAsync()
        {
            while (true)
            {
                (TTrigger Trigger, bool HasArgument, Type ArgumentType, object Argument, TaskCompletionSource<bool> Done) item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    item = _queue.Dequeue();
                }

                try
                {
                    await ExecuteAsync(item.Trigger, item.HasArgument, item.ArgumentType, item.Argument);
                    item.Done.TrySetResult(true);
                }
                catch (Exception exception)
                {
                    item.Done.TrySetException(exception);
                }
            }
        }

        private async Task ExecuteAsync(TTrigger trigger, bool hasArgument, Type argumentType, object argument)
        {
            var current = CurrentState;
            var currentRepresentation = _configuration.States[current];

            if (!currentRepresentation.Triggers.TryGetValue(trigger, out var triggerRepresentation))
            {
                UnhandledTrigger?.Invoke(new UnhandledTriggerEventArgs<TState, TTrigger>(current, trigger));
                return;
            }

            if (triggerRepresentation.IsIgnored)
            {
                return;
            }

            if (hasArgument && triggerRepresentation.ArgumentType != null && triggerRepresentation.ArgumentType != argumentType)
            {
                throw new InvalidOperationException(
                    $"Trigger {trigger} takes an argument of type {triggerRepresentation.ArgumentType}, not {argumentType}.");
            }

            var nextState = triggerRepresentation.NextState;
            if (!_configuration.States.TryGetValue(nextState, out var nextRepresentation))
            {
                InvalidState?.Invoke(new InvalidStateEventArgs<TState, TTrigger>(current, nextState, trigger));
                return;
            }

            var transition = new Transition<TState, TTrigger>(current, nextState);

            if (currentRepresentation.OnExit != null)
            {
                await currentRepresentation.OnExit(transition);
            }

            if (triggerRepresentation.Action != null)
            {
                await triggerRepresentation.Action(transition, argument);
            }

            if (nextRepresentation.OnEntry != null)
            {
                await nextRepresentation.OnEntry(transition);
            }

            lock (_stateLock) _currentState = nextState;
            TransitionExecuted?.Invoke(new TransitionExecutedEventArgs<TState, TTrigger>(current, nextState, trigger));
        }
    }
}
