/*
 * Wraps an IDisposable with a flag that says whether disposing the wrapper also disposes the
 * wrapped object. Give and Given build wrappers that own their object, Lend and Borrowed build
 * ones that do not, and BorrowOrCreate picks between the two.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils;

namespace MelraLin.Utils
{
    public static class Owned
    {
        public static Owned<T> Give<T>(T own) where T : class, IDisposable
        {
            return new Given<T>(own);
        }

        public static Owned<T> Lend<T>(T own) where T : class, IDisposable
        {
            return new Borrowed<T>(own);
        }


        /// <summary>
        /// Only an object made here is owned. A null obj runs the factory and gives away its
        /// result, while a caller's object is only lent and stays alive after disposal.
        /// </summary>
        public static Owned<T> BorrowOrCreate<T>(T? obj, Func<T> createIfNull) where T : class, IDisposable
        {
            if (obj == null)
            {
                return Give(createIfNull());
            }
            return Lend(obj);
        }
    }



    public sealed class Given<T> : Owned<T> where T : class, IDisposable
    {
        public Given(T obj) : base(obj, true)
        {
        }

        public static implicit operator Given<T>(T obj)
        {
            return new Given<T>(obj);
        }
    }

    public sealed class Borrowed<T> : Owned<T> where T : class, IDisposable
    {
        public Borrowed(T obj) : base(obj, false)
        {
        }

        public static implicit operator Borrowed<T>(T obj)
        {
            return new Borrowed<T>(obj);
        }
    }


    public class Owned<T> : IDisposable where T : class, IDisposable
    {

        public Owned(T obj, bool isOwned)
        {
            // Null is rejected here, so every wrapper, including those built by the implicit
            // conversions, holds a non-null Object.
            var nonNull = obj ?? throw new ArgumentNullException(nameof(obj));

            Object = nonNull;
            IsOwned = isOwned;
        }

        bool _isDisposed;
        public T Object { get; }
        public bool IsOwned { get; }

        public void Dispose()
        {
            if(_isDisposed)
            {
                return;
            }

            try
            {
                if(IsOwned)
                {
                    Object.Dispose();
                }
            }
            finally
            {
                // This is set even when Object.Dispose throws, so a later call does not retry a
                // failed disposal.
                _isDisposed = true;
            }
        }
        public static implicit operator T(Owned<T> own) => own.Object;
    }
}
