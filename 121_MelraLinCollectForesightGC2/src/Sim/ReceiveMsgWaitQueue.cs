/*
 * Declares a first-in, first-out queue of ForesightData that adds no members of its own.
 */
namespace MelraLin.Collect.ForesightGC2.Sim;

public sealed class ReceiveMsgWaitQueue : Queue<ForesightData>
{
    public ReceiveMsgWaitQueue()
    {
    }
}
