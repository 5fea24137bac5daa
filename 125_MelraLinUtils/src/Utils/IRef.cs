using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// A counted reference to a shared value. Share hands out another reference to the same value;
    /// the value is released when the last reference is disposed.
    /// </summary>
    public interface IRef<T> : IDisposable
    {
        T Value { get; }

        IRef<T> Share();

        /// <summary>
        /// Like Share, for a value that may already be released.
        /// </summary>
        IRef<T> TryShare();

        IRef<Tas> ShareCast<Tas>() where Tas : class, IDisposable;

        IRef<Tas> TryShareCast<Tas>() where Tas : class, IDisposable;
    }
}
