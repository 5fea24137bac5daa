/*
 * Helpers for Stateless machines: firing a trigger only when CanFire allows it, returning whether
 * it fired, and ignoring every trigger value within one state.
 */
using Stateless;
using System;

namespace MelraLin.Utils.Extensions
{

    public static class StatelessExtensions
    {
        public static bool TryFire<TState, TTrigger>(
            this StateMachine<TState, TTrigger> stateMachine,
            TTrigger trigger
        )
        {
            if (!stateMachine.CanFire(trigger))
            {
                return false;
            }
            stateMachine.Fire(trigger);
            return true;
        }

        public static void IgnoreAll<TState, TTrigger>(
            this StateMachine<TState, TTrigger>.StateConfiguration configuration
        )
        {
            // TTrigger must be an enum type, or Enum.GetValues throws ArgumentException.
            foreach (TTrigger value in Enum.GetValues(typeof(TTrigger)))
            {
                configuration.Ignore(value);
            }
        }
    }

}
