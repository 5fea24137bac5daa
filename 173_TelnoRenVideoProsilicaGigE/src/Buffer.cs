/*
 * Pairs an unmanaged memory pointer with its byte size and compares by both fields, so
 * default(Buffer), exposed as ZeroBuffer, can serve as the empty value.
 */
using System;

namespace TelnoRen.Video.Prosilica.GigE
{
    public struct Buffer : IEquatable<Buffer>
    {
        public IntPtr Ptr { get; set; }
        public uint Size { get; set; }

        public static Buffer ZeroBuffer
        {
            get { return default (Buffer); }
        }

        public static bool operator ==(Buffer b1, Buffer b2)
        {
            return b1.Equals(b2);
        }

        public static bool operator !=(Buffer b1, Buffer b2)
        {
            return !(b1 == b2);
        }

        public bool Equals(Buffer other)
        {
            return other.Ptr.Equals(Ptr) && other.Size == Size;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (obj.GetType() != typeof (Buffer))
                return false;
            return Equals((Buffer) obj);
        }

        /// <summary>
        /// The hash combines both fields, and unchecked lets the multiply by 397 wrap on overflow
        /// instead of throwing, so equal buffers always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (Ptr.GetHashCode()*397) ^ Size.GetHashCode();
            }
        }
    }
}
