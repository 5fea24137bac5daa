/*
 * Thumbnail image with its URL and pixel size, compared by value across all three fields.
 */
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class ThumbnailDto : IEquatable<ThumbnailDto>, IThumbnail
    {
        public int Height { get; set; }
        
        public string Url { get; set; }

        public int Width { get; set; }

        public bool Equals(ThumbnailDto other)
        {
            return (Width == other.Width
                    && Height == other.Height
                    && Url == other.Url);
        }

        public override int GetHashCode()
        {
            // Starts from 91 (13 * 7), then folds in each field as hash * 7 + field hash; a null
            // Url adds 0.
            return (((unchecked ((13 * 7) + Width.GetHashCode())) * 7 + Height.GetHashCode()) * 7 + (Url != null ? Url.GetHashCode() : 0));
        }
    }
}
