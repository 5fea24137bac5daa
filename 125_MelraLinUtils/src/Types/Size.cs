/*
 * Holds an immutable integer width and height with value equality; the init accessors allow
 * with-expressions, and the implicit operator lets a Size go wherever a SizeF is expected.
 */
using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// An integer width and height, as of a video frame in pixels.
    /// </summary>
    public readonly struct Size : IEquatable<Size> {
        public Size(int width, int height) {
            Width = width;
            Height = height;
        }

        public int Width { get; init; }

        public int Height { get; init; }

        public static Size Empty => default;

        /// <summary>
        /// Only 0x0 is empty; 0x480 is not.
        /// </summary>
        public bool IsEmpty => Width == 0 && Height == 0;

        /// <summary>
        /// Implicit because int converts to float without a cast; magnitudes above 2^24 may round,
        /// so 16777217 becomes 16777216.
        /// </summary>
        public static implicit operator SizeF(Size size) => new SizeF(size.Width, size.Height);

        public bool Equals(Size other) => Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is Size other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Width, Height);

        public static bool operator ==(Size left, Size right) => left.Equals(right);

        public static bool operator !=(Size left, Size right) => !left.Equals(right);

        /// <summary>
        /// Width comes first, so 1920 by 1080 prints as 1920x1080.
        /// </summary>
        public override string ToString() => $"{Width}x{Height}";
    }
}
