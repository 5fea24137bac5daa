using System.Threading;

namespace TelnoRen.Utilities
{
    /// <summary>
    /// A single-slot handoff between threads: the setter waits until a reader takes the value.
    /// </summary>
    public interface IBlockingValue<T>
    {
        /// <summary>
        /// Sets the internal value for the blocking value.
        /// This function will block calling thread until you call GetValue().
        /// </summary>
        void SetValue(T value);

        /// <summary>
        /// returns the internal value for the blocking value. First you need to call SetValue() to set it.
        /// </summary>
        /// <param name="cancellationToken"> (optional) cancellation token. Could be supplied viaTimeT imeout.FromCancellationToken()</param>
        T GetValue(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Invalidates the value in the BlockingValue(frees the possible blocking thread on GetValue())
        /// </summary>
        void Invalidate();
    }
}
