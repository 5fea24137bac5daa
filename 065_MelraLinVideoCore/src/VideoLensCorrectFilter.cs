using MelraLin.Utils.Extensions;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// As a struct this is copied on assignment, so changing a copy's properties leaves the
    /// original unchanged.
    /// </summary>
    public struct VideoLensCorrectFilter : System.IEquatable<VideoLensCorrectFilter>
    {
        public double K1 { get; set; }

        public double K2 { get; set; }

        public double K3 { get; set; }

        public bool ShowGrid { get; set; }

        /// <summary>
        /// Returns true if the value is equal to the other value
        /// </summary>
        public bool Equals(VideoLensCorrectFilter other)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==, so a filter holding NaN still
            // equals itself.
            return K1.Equals(other.K1) && K2.Equals(other.K2) && K3.Equals(other.K3) && ShowGrid.Equals(other.ShowGrid);
        }

        /// <summary>
        /// Returns true if the value is the same as the other object
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // The is test fails for any other type.
            return obj is VideoLensCorrectFilter && Equals((VideoLensCorrectFilter) obj);
        }

        /// <summary>
        /// Returns the hashed value of all values set in the filter
        /// </summary>
        public override int GetHashCode()
        {
            // Lets the multiplications wrap on overflow instead of throwing in a checked build.
            unchecked
            {
                var hashCode = K1.GetHashCode();
                hashCode = (hashCode*397) ^ K2.GetHashCode();
                hashCode = (hashCode*397) ^ K3.GetHashCode();
                hashCode = (hashCode*397) ^ ShowGrid.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Calculates if the two values are equal
        /// </summary>
        public static bool operator ==(VideoLensCorrectFilter left, VideoLensCorrectFilter right)
        {
            // Goes through Equals, so == keeps the same NaN handling.
            return left.Equals(right);
        }
        
        /// <summary>
        /// Calculates if the two values are not equal
        /// </summary>
        public static bool operator !=(VideoLensCorrectFilter left, VideoLensCorrectFilter right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Gets a string representation of the values
        /// </summary>
        public override string ToString()
        {
            // When IsDefault returns true, the field values are not printed.
            return this.IsDefault() ? "default" : $"{nameof(VideoLensCorrectFilter)} K1: {K1}, K2: {K2}, K3: {K3}, ShowGrid: {ShowGrid}";
        }
    }
}
