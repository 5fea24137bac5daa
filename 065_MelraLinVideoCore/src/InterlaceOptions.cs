using System;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// Value type that stores options for encoding video based on <see cref="VideoInterlacedMode"/> modes
    /// </summary>
    public struct InterlaceOptions : IEquatable<InterlaceOptions>
    {
        /// <summary>
        /// The field order processing mode.
        ///
        /// In interlaced video processing, each frame is composed of two fields.
        /// This determines which field is processed first in the encoding process.
        /// </summary>
        public VideoInterlacedMode FieldOrder;

        /// <summary>
        /// Whether the video content should be encoded using interlaced mode.
        ///
        /// When set to <see langword="true"/>, each frame will be encoded as two separate fields
        /// (odd and even lines).
        /// </summary>
        public bool Interlaced;

        /// <inheritdoc/>
        public bool Equals(InterlaceOptions other)
        {
            // Two options are equal only when both the field order and the interlaced flag match,
            // so an unused field order still distinguishes otherwise identical progressive
            // settings.
            return FieldOrder == other.FieldOrder && Interlaced == other.Interlaced;
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // Boxed comparisons must agree with the typed Equals, so only another InterlaceOptions
            // can compare equal.
            return obj is InterlaceOptions other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Equal values always produce equal hashes; for example field order 2 with Interlaced
            // true gives 794 XOR the bool hash.
            return ((int)FieldOrder * 397) ^ Interlaced.GetHashCode();
        }

        /// <summary>Equality operator.</summary>
        public static bool operator ==(InterlaceOptions left, InterlaceOptions right) => left.Equals(right);

        /// <summary>Inequality operator.</summary>
        public static bool operator !=(InterlaceOptions left, InterlaceOptions right) => !left.Equals(right);
    }
}
