// Stand-in for LiquidState: the awaitable state machine as its users see it.
using System;
using System.Threading.Tasks;
using LiquidState.Core;

namespace LiquidState.Awaitable.Core
{
    public interface IAwaitableStateMachine<TState, TTrigger>
    {
        TState CurrentState { get; }

        event Action<TransitionExecutedEventArgs<TState, TTrigger>> TransitionExecuted;
        event Action<UnhandledTriggerEventArgs<TState, TTrigger>> UnhandledTrigger;
        event Action<InvalidStateEventArgs<TState, TTrigger>> InvalidState;

        Task FireAsync(TTrigger trigger);
        Task FireAsync<TArgument>(ParameterizedTrigger<TTrigger, TArgument> parameterizedTrigger, TArgument argument);
    }
}
