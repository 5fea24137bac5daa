// Stand-in for LiquidState: what one state does on entry and exit and how it answers each trigger.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LiquidState.Awaitable
{
    internal class AwaitableStateRepresentation<TState, TTrigger>
    {
        public AwaitableStateRepresentation(TState state)
        {
            State = state;
        }

        public TState State { get; }
        public Func<Transition<TState, TTrigger>, Task> OnEntry { get; set; }
        public Func<Transition<TState, TTrigger>, Task> OnExit { get; set; }
        public Dictionary<TTrigger, AwaitableTriggerRepresentation<TState, TTrigger>> Triggers { get; } =
            new Dictionary<TTrigger, AwaitableTriggerRepresentation<TState, TTrigger>>();
    }

    internal class AwaitableTriggerRepresentation<TState, TTrigger>
    {
        public bool IsIgnored { get; set; }
        public bool IsReentry { get; set; }
        public TState NextState { get; set; }
        /// <summary>The argument type of a parameterized trigger, null for a plain one.</summary>
        public Type ArgumentType { get; set; }
        public Func<Transition<TState, TTrigger>, object, Task> Action { get; set; }
    }
}
