// Stand-in for LiquidState: raised after a transition has run all its handlers.
namespace LiquidState
{
    public class TransitionExecutedEventArgs<TState, TTrigger>
    {
        public TransitionExecutedEventArgs(TState pastState, TState currentState, TTrigger trigger)
        {
            PastState = pastState;
            CurrentState = currentState;
            Trigger = trigger;
        }

        public TState PastState { get; }
        public TState CurrentState { get; }
        public TTrigger Trigger { get; }
    }
}
