using System;
using System.ComponentModel;

namespace TelnoRen.Utilities.Threads.ThreadSafeWrapper
{
    /// <summary>
    /// The synchronizer of the Test sample: it owns no thread, so every call runs at once on the caller's thread.
    /// </summary>
    public sealed class InvokeTest : ISynchronizeInvoke
    {
        public bool InvokeRequired => false;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            throw new NotSupportedException("InvokeTest runs every call on the caller's thread; nothing is posted.");
        }

        public object EndInvoke(IAsyncResult result)
        {
            throw new NotSupportedException("InvokeTest runs every call on the caller's thread; nothing is posted.");
        }

        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }
}
