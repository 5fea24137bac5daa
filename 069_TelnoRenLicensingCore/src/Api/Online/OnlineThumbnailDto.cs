/*
 * A thumbnail reference with value equality over its URL, height and width.
 */
using System;

namespace TelnoRen.Licensing.Core.Api.Online
{
    public class OnlineThumbnailDto : IEquatable<OnlineThumbnailDto>
    {
        public string Url { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        /// <summary>
        /// Returns false for a null argument. Otherwise all three fields must match, and the URL is
        /// compared by ordinal string value.
        /// </summary>
        public bool Equals(OnlineThumbnailDto other)
        {
            return other != null && Width == other.Width && Height == other.Height && Url == other.Url;
        }

        /// <summary>
        /// Folds Width, Height and Url in that order into a seed of 13, multiplying by 7 each step.
        /// Unchecked arithmetic lets the product wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 13;
                hash = (hash * 7) + Width.GetHashCode();
                hash = (hash * 7) + Height.GetHashCode();
                hash = (hash * 7) + Url.GetHashCode();
                return hash;
            }
        }
    }
}
