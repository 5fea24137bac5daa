using System;

namespace MelraLin.Utils
{
    /// <summary>
    /// A value handed out together with the lifetime that goes with it; disposing releases that
    /// lifetime.
    /// </summary>
    public interface IValuedDisposable<out T> : IDisposable
    {
        T Value { get; }
    }
}
