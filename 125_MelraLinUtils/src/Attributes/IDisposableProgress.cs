using System;

namespace MelraLin.Utils.Attributes
{
    /// <summary>
    /// A progress reporter that is disposed when reporting is over.
    /// </summary>
    public interface IDisposableProgress<in T> : IProgress<T>, IDisposable
    {
    }
}
