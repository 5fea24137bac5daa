// Stand-in for LiquidState: the factory that makes the configuration of an awaitable state machine.
using LiquidState.Awaitable;

namespace LiquidState
{
    public static class StateMachineFactory
    {
        public static AwaitableConfiguration<TState, TTrigger> CreateAwaitableConfiguration<TState, TTrigger>()
        {
            return new AwaitableConfiguration<TState, TTrigger>();
        }
    }
}
