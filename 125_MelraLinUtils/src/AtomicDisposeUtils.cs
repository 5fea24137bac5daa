using System;
using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// A simple static utility to replace an IDisposable instance atomically.
    /// </summary>
    public static class AtomicDisposeUtils
    {
        /// <summary>
        /// Atomically, replace the reference disposeObject with a new object via a factory method and dispose the replaced object if any.
        /// </summary>
        /// <typeparam name="T">Disposable typep</typeparam>
        /// <param name="disposeObject">Target reference</param>
        /// <param name="newObjectFactory">Factory method to generate a new object</param>
        public static void ReplaceAndDispose<T>(ref T disposeObject, Func<T> newObjectFactory)
            where T : class, IDisposable
        {
            // The factory runs before the swap, so if it throws, the current object stays in place
            // and undisposed.
            var newObject = newObjectFactory();
            ReplaceAndDispose(ref disposeObject, newObject);
        }

        /// <summary>
        /// Atomically, replace the reference disposeObject with a new object and dispose the replaced object if any.
        /// </summary>
        /// <typeparam name="T">Disposable type</typeparam>
        /// <param name="disposeObject">Target reference</param>
        /// <param name="newValue">A new object</param>
        public static void ReplaceAndDispose<T>(ref T disposeObject, T newValue)
            where T : class, IDisposable
        {
            // A null new value is rejected before the swap, so the reference is never cleared by
            // this overload.
            if (newValue == null)
            {
                throw new InvalidOperationException("ReplaceAndDispose, newValue==null");
            }

            // Exchange returns the previous value, so only one caller ever sees and disposes a
            // given old object, even under concurrent replacement.
            Interlocked.Exchange(ref disposeObject, newValue)?.Dispose();
        }

        /// <summary>
        /// Atomically, replace the reference disposeObject with null and dispose the replaced object if any.
        /// </summary>
        /// <typeparam name="T">Disposable type</typeparam>
        /// <param name="disposeObject">Target reference</param>
        public static void NullAndDispose<T>(ref T disposeObject)
            where T : class, IDisposable
        {
            // Concurrent calls race on the exchange; exactly one gets the old object and disposes
            // it, the rest see null.
            Interlocked.Exchange(ref disposeObject, null)?.Dispose();
        }
    }
}
