using System.Threading;

namespace TelnoRen.Utilities.Threads.DelegateQueue
{
    /// <summary>
    /// A queue of delegates run one at a time on a thread of its own: the older name of the custom
    /// dispatcher that the DirectShow and GigE controls derive from. It hands itself to their graph
    /// wrappers as the call target (ISynchronizeInvoke) and as the window message handler.
    /// </summary>
    public class SuperDelegateQueue : CustomDispatcher.CustomDispatcher
    {
        public SuperDelegateQueue()
            : base(null, ApartmentState.STA)
        {
        }
    }
}
