// Stand-in for LiquidState: a trigger that carries an argument of type TArgument to its handlers.
namespace LiquidState
{
    public class ParameterizedTrigger<TTrigger, TArgument>
    {
        internal ParameterizedTrigger(TTrigger trigger)
        {
            Trigger = trigger;
        }

        public TTrigger Trigger { get; }
    }
}
