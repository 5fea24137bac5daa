/*
 * Holds an immutable float width and height with value equality; the conversion to Size is
 * explicit because it drops the fraction.
 */
using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A floating-point width and height.
    /// </summary>
    public readonly struct SizeF : IEquatable<SizeF> {
        public SizeF(float width, float height) {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }

        public static SizeF Empty => default;

        /// <summary>
        /// Uses == on the floats, so a 0 by -0 size counts as empty, and a NaN dimension never
        /// does.
        /// </summary>
        public bool IsEmpty => Width == 0 && Height == 0;

        /// <summary>
        /// Truncates both dimensions toward zero.
        /// </summary>
        public static explicit operator Size(SizeF size) => new Size((int)size.Width, (int)size.Height);

        /// <summary>
        /// float.Equals counts NaN as equal to NaN, so a size with a NaN dimension still equals
        /// itself.
        /// </summary>
        public bool Equals(SizeF other) => Width.Equals(other.Width) && Height.Equals(other.Height);

        public override bool Equals(object obj) => obj is SizeF other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Width, Height);

        public static bool operator ==(SizeF left, SizeF right) => left.Equals(right);

        public static bool operator !=(SizeF left, SizeF right) => !left.Equals(right);

        /// <summary>
        /// The numbers are formatted with the current culture, so a width of 1.5 may print as 1,5.
        /// </summary>
        public override string ToString() => $"{Width}x{Height}";
    }
}
