// Stand-in for LiquidState: the source and destination of the transition being executed.
namespace LiquidState
{
    public class Transition<TState, TTrigger>
    {
        public Transition(TState source, TState destination)
        {
            Source = source;
            Destination = destination;
        }

        public TState Source { get; }
        public TState Destination { get; }
    }
}
