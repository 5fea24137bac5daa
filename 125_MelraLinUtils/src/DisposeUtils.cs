/*
 * Disposes values held in fields, array slots or sequences, and clears or replaces the holder
 * where one is passed. Presence is tested with object.Equals against default(T): for reference
 * types null is skipped, and for value types a value equal to its default is not disposed. The
 * array helpers work slot by slot and clear each slot before its old value is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelraLin.Utils
{
    [Obsolete("Do not use DisposeUtils. See https://code.example/desktop/pull/107 for " +
              "discussion. This type is kept for backwards compatibility with older stable branches in " +
              "desktop, and other repositories like App and Online. Eventually remove this type from " +
              "Shared when all usages are removed and the previous desktop stable branch is at least 7.1.")]
    public static class DisposeUtils
    {
        public static void DisposeReplace<T>(ref T disposeObject, Func<T> newObject)
            where T : IDisposable
        {
            var obj = disposeObject;

            if (!object.Equals(obj, default(T)))
            {
                obj.Dispose();
            }

            disposeObject = newObject();
        }

        /// <summary>
        /// Interlocked.Exchange swaps in null and returns the old reference in one step, so
        /// concurrent callers dispose it only once.
        /// </summary>
        public static void Dispose<T>(ref T disposeObject) where T : class, IDisposable
        {
            Interlocked.Exchange(ref disposeObject, null)?.Dispose();
        }

        public static void DisposeVal<T>(ref T disposeObject) where T : IDisposable
        {
            var obj = disposeObject;
            // Cleared before Dispose, so the field no longer refers to the object even when its
            // Dispose throws.
            disposeObject = default(T);

            if (!object.Equals(obj, default(T)))
            {
                obj.Dispose();
            }
        }

        public static void Dispose<T>(T disposeObject) where T : IDisposable
        {
            if (!object.Equals(disposeObject, default(T)))
            {
                disposeObject.Dispose();
            }
        }

        public static void Dispose<T>(T[] disposeArray) where T : IDisposable
        {
            if (disposeArray == null)
            {
                return;
            }

            for (var i = 0; i < disposeArray.Length; i++)
            {
                // Goes through the index overload so each slot is set to default before its object
                // is disposed.
                Dispose(i, disposeArray);
            }
        }

        public static void Dispose<T>(int i, T[] disposeArray) where T : IDisposable
        {
            if (disposeArray == null)
            {
                return;
            }

            // An index outside the array throws IndexOutOfRangeException; a null array has already
            // returned.
            var dispObject = disposeArray[i];

            disposeArray[i] = default(T);

            Dispose(dispObject);
        }

        public static void DisposeReplace<T>(int i, T[] disposeArray, Func<T> newObject)
            where T : IDisposable
        {
            if (newObject == null)
            {
                throw new ArgumentNullException(nameof(newObject));
            }

            if (disposeArray == null)
            {
                return;
            }

            var dispObject = disposeArray[i];

            if (!object.Equals(disposeArray[i], default(T)))
            {
                Dispose(dispObject);
            }

            disposeArray[i] = newObject();
        }

        public static void DisposeItems<T>(IEnumerable<T> items) where T : IDisposable
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                // Null items are skipped; the sequence is only read, and its items are not
                // removed.
                item?.Dispose();
            }
        }
    }
}
