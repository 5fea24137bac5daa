// Stand-in for LiquidState: the states, triggers and handlers of an awaitable state machine,
// filled in by ForState(...) before the machine is made.
using System.Collections.Generic;

namespace LiquidState.Awaitable
{
    public class AwaitableConfiguration<TState, TTrigger>
    {
        internal readonly Dictionary<TState, AwaitableStateRepresentation<TState, TTrigger>> States =
            new Dictionary<TState, AwaitableStateRepresentation<TState, TTrigger>>();

        public ParameterizedTrigger<TTrigger, TArgument> SetTriggerParameter<TArgument>(TTrigger trigger)
        {
            return new ParameterizedTrigger<TTrigger, TArgument>(trigger);
        }

        public AwaitableStateConfigurationHelper<TState, TTrigger> ForState(TState state)
        {
            if (!States.TryGetValue(state, out var representation))
            {
                representation = new AwaitableStateRepresentation<TState, TTrigger>(state);
                States.Add(state, representation);
            }

            return new AwaitableStateConfigurationHelper<TState, TTrigger>(representation);
        }
    }
}
