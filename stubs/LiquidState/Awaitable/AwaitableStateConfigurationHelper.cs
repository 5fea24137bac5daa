// Stand-in for LiquidState: the fluent ForState(...) API (OnEntry, OnExit, Permit, PermitReentry,
// Ignore). Each handler may be synchronous or return a Task, with or without the transition.
using System;
using System.Threading.Tasks;

namespace LiquidState.Awaitable
{
    public class AwaitableStateConfigurationHelper<TState, TTrigger>
    {
        private readonly AwaitableStateRepresentation<TState, TTrigger> _representation;

        internal AwaitableStateConfigurationHelper(AwaitableStateRepresentation<TState, TTrigger> representation)
        {
            _representation = representation;
        }

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnEntry(Func<Task> action)
            => SetEntry(_ => action());

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnEntry(Func<Transition<TState, TTrigger>, Task> action)
            => SetEntry(action);

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnEntry(Action action)
            => SetEntry(_ => { action(); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnEntry(Action<Transition<TState, TTrigger>> action)
            => SetEntry(t => { action(t); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnExit(Func<Task> action)
            => SetExit(_ => action());

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnExit(Func<Transition<TState, TTrigger>, Task> action)
            => SetExit(action);

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnExit(Action action)
            => SetExit(_ => { action(); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> OnExit(Action<Transition<TState, TTrigger>> action)
            => SetExit(t => { action(t); return Task.CompletedTask; });

        // Plain triggers.

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit(TTrigger trigger, TState resultingState)
            => Add(trigger, resultingState, false, null, null);

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit(TTrigger trigger, TState resultingState, Func<Task> onTriggerAction)
            => Add(trigger, resultingState, false, null, (_, _) => onTriggerAction());

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit(TTrigger trigger, TState resultingState,
            Func<Transition<TState, TTrigger>, Task> onTriggerAction)
            => Add(trigger, resultingState, false, null, (t, _) => onTriggerAction(t));

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit(TTrigger trigger, TState resultingState, Action onTriggerAction)
            => Add(trigger, resultingState, false, null, (_, _) => { onTriggerAction(); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit(TTrigger trigger, TState resultingState,
            Action<Transition<TState, TTrigger>> onTriggerAction)
            => Add(trigger, resultingState, false, null, (t, _) => { onTriggerAction(t); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> PermitReentry(TTrigger trigger)
            => Add(trigger, _representation.State, true, null, null);

        public AwaitableStateConfigurationHelper<TState, TTrigger> PermitReentry(TTrigger trigger, Func<Task> onTriggerAction)
            => Add(trigger, _representation.State, true, null, (_, _) => onTriggerAction());

        public AwaitableStateConfigurationHelper<TState, TTrigger> PermitReentry(TTrigger trigger,
            Func<Transition<TState, TTrigger>, Task> onTriggerAction)
            => Add(trigger, _representation.State, true, null, (t, _) => onTriggerAction(t));

        public AwaitableStateConfigurationHelper<TState, TTrigger> Ignore(TTrigger trigger)
        {
            _representation.Triggers[trigger] = new AwaitableTriggerRepresentation<TState, TTrigger> { IsIgnored = true };
            return this;
        }

        // Parameterized triggers.

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, TState resultingState, Func<TArgument, Task> onTriggerAction)
            => Add(trigger.Trigger, resultingState, false, typeof(TArgument), (_, a) => onTriggerAction(Cast<TArgument>(a)));

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, TState resultingState,
            Func<Transition<TState, TTrigger>, TArgument, Task> onTriggerAction)
            => Add(trigger.Trigger, resultingState, false, typeof(TArgument), (t, a) => onTriggerAction(t, Cast<TArgument>(a)));

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, TState resultingState, Action<TArgument> onTriggerAction)
            => Add(trigger.Trigger, resultingState, false, typeof(TArgument),
                (_, a) => { onTriggerAction(Cast<TArgument>(a)); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> Permit<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, TState resultingState,
            Action<Transition<TState, TTrigger>, TArgument> onTriggerAction)
            => Add(trigger.Trigger, resultingState, false, typeof(TArgument),
                (t, a) => { onTriggerAction(t, Cast<TArgument>(a)); return Task.CompletedTask; });

        public AwaitableStateConfigurationHelper<TState, TTrigger> PermitReentry<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, Func<TArgument, Task> onTriggerAction)
            => Add(trigger.Trigger, _representation.State, true, typeof(TArgument), (_, a) => onTriggerAction(Cast<TArgument>(a)));

        public AwaitableStateConfigurationHelper<TState, TTrigger> PermitReentry<TArgument>(
            ParameterizedTrigger<TTrigger, TArgument> trigger, Func<Transition<TState, TTrigger>, TArgument, Task> onTriggerAction)
            => Add(trigger.Trigger, _representation.State, true, typeof(TArgument), (t, a) => onTriggerAction(t, Cast<TArgument>(a)));

        private static TArgument Cast<TArgument>(object argument)
            => argument is TArgument typed ? typed : default;

        private AwaitableStateConfigurationHelper<TState, TTrigger> SetEntry(Func<Transition<TState, TTrigger>, Task> action)
        {
            _representation.OnEntry = action ?? throw new ArgumentNullException(nameof(action));
            return this;
        }

        private AwaitableStateConfigurationHelper<TState, TTrigger> SetExit(Func<Transition<TState, TTrigger>, Task> action)
        {
            _representation.OnExit = action ?? throw new ArgumentNullException(nameof(action));
            return this;
        }

        private AwaitableStateConfigurationHelper<TState, TTrigger> Add(TTrigger trigger, TState nextState, bool isReentry,
            Type argumentType, Func<Transition<TState, TTrigger>, object, Task> action)
        {
            _representation.Triggers[trigger] = new AwaitableTriggerRepresentation<TState, TTrigger>
            {
                NextState = nextState,
                IsReentry = isReentry,
                ArgumentType = argumentType,
                Action = action
            };
            return this;
        }
    }
}
