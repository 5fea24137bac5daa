/*
 * Stands in for a reference that holds no value: it only records whether Dispose was called, and
 * reading the value through either interface, or sharing or casting the reference, throws
 * NotSupportedException.
 */
using MelraLin.Utils;
using MelraLin.Utils.Utils;
using System;
using System.Reactive.Disposables;

namespace TelnoRen.Utilities;

public sealed class EmptyRef<T> : IRef<T>, IValuedDisposable<T>, IDisposable, ICancelable
{
    public bool IsDisposed { get; private set; }
    T IRef<T>.Value => throw new NotSupportedException();

    T IValuedDisposable<T>.Value => throw new NotSupportedException();

    public void Dispose()
    {
        // There is nothing to release, so repeated calls just set the flag again.
        IsDisposed = true;
    }

    public IRef<T> Share()
    {
        throw new NotSupportedException();
    }

    public IRef<Tas> ShareCast<Tas>() where Tas : class, IDisposable
    {
        throw new NotSupportedException();
    }

    public IRef<T> TryShare()
    {
        throw new NotSupportedException();
    }

    public IRef<Tas> TryShareCast<Tas>() where Tas : class, IDisposable
    {
        throw new NotSupportedException();
    }
}
