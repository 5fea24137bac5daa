/*
 * Abstract image made of native buffers, a line-size array and an image size; subclasses supply
 * disposal and the disposed flag. Two images are equal when their buffer arrays and line-size
 * arrays match element by element in order and their sizes are equal.
 */
#region

using System;
using System.Reactive.Disposables;
using MelraLin.Collect.Core.Video;
using TelnoRen.Utilities;

#endregion

namespace MelraLin.Video.Core
{
    public abstract class NativeImageBase : IEquatable<NativeImageBase>, ICancelable, IDisposable
    {
        /// <summary>
        /// Public fields, so equality and hashing read whatever arrays are current; replacing or
        /// changing them changes the hash.
        /// </summary>
        public NativeBufferBase[] Buffers;

        public int[] LineSizes;

        public NativeImageSize Size;

        public abstract bool IsDisposed { get; }

        public abstract void Dispose();

        public bool Equals(NativeImageBase other)
        {
            return other is not null && Buffers.SequenceEqualArray(other.Buffers) &&
                   LineSizes.SequenceEqualArray(other.LineSizes) && Size.Equals(other.Size);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is NativeImageBase other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the array contents in order, matching Equals.
            var hash = new HashCode();
            if (Buffers != null)
            {
                foreach (var buffer in Buffers)
                {
                    // Each buffer hashes by its handle, in line with NativeBufferBase equality, so
                    // images built over the same handles hash alike.
                    hash.Add(buffer);
                }
            }

            if (LineSizes != null)
            {
                foreach (var lineSize in LineSizes)
                {
                    hash.Add(lineSize);
                }
            }

            hash.Add(Size);
            return hash.ToHashCode();
        }
        }
}
