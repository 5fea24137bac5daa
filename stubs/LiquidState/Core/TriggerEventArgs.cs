// Stand-in for LiquidState: arguments of the UnhandledTrigger and InvalidState events.
namespace LiquidState.Core
{
    /// <summary>A trigger that the current state neither permits nor ignores.</summary>
    public class UnhandledTriggerEventArgs<TState, TTrigger>
    {
        public UnhandledTriggerEventArgs(TState currentState, TTrigger trigger)
        {
            CurrentState = currentState;
            Trigger = trigger;
        }

        public TState CurrentState { get; }
        public TTrigger Trigger { get; }
    }

    /// <summary>A permitted trigger whose target state has no configuration.</summary>
    public class InvalidStateEventArgs<TState, TTrigger>
    {
        public InvalidStateEventArgs(TState currentState, TState targetState, TTrigger trigger)
        {
            CurrentState = currentState;
            TargetState = targetState;
            Trigger = trigger;
        }

        public TState CurrentState { get; }
        public TState TargetState { get; }
        public TTrigger Trigger { get; }
    }
}
