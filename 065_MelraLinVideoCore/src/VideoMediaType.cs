using System;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// Model for video media type.
    /// </summary>
    /// <remarks>
    /// See https://msdn.microsoft.com/en-us/library/windows/desktop/ms697067.aspx
    /// for more information about some of these properties.
    /// </remarks>
    public partial class VideoMediaType : IEquatable<VideoMediaType>
    {
        /// <summary>
        /// The format or codec, e.g. MJPG, UYVY, RAW, YUY2 etc.
        /// </summary>
        public VideoFormat VideoFormat { get; protected set; }
        
        /// <summary>
        /// Size of surface used to store the video image.
        /// </summary>
        public Size Size { get; protected set; }

        /// <summary>
        /// The size of the video stream after all scaling and cropping
        /// are complete. This doesn't change the amount of data, it
        /// simply compensates for pixel aspect ratio (see PixelAR) to
        /// make circles look like circles instead of stretched ovals.
        /// </summary>
        /// <example>
        /// Trust us, you'll want this instead of `Size`...
        /// </example>
        public Size DisplaySize
        {
            // Only the width is scaled, by the pixel aspect ratio. For example, 720x480 with a
            // ratio of 8/9 gives 640x480. The int cast truncates any fraction toward zero.
            get { return new Size((int) (Size.Width * (double) PixelAR), Size.Height); }
        }
        
        /// <summary>
        /// Ratio of resolution to real-world size of physical surface.
        /// In other words, what does a 720x480 NTSC DVD frame look like on an HDTV monitor?
        /// Well, it depends on both the size of the monitor, and also the native resolution.
        /// </summary>
        /// <remarks>NOT pixels-per-inch. See https://msdn.microsoft.com/en-us/library/windows/desktop/aa473806.aspx</remarks>
        public Rational StorageAR { get; protected set; }
        
        /// <summary>
        /// Ratio of length to width. Also known as "display aspect ratio."
        /// </summary>
        public Rational DisplayAR { get; protected set; }

        /// <summary>
        /// <em>This is not what you think it is.</em> 
        /// </summary>
        /// <value>The pixel aspect ratio, the same value as `PixelAR`.</value>
        /// <details>
        /// <para>
        /// No, seriously. Don't use this value at all.
        /// </para>
        /// </details>
        [Obsolete]
        public Rational SampleAR
        {
            // Reads and writes PixelAR, so setting this changes PixelAR too.
            get { return PixelAR; }
            private set { PixelAR = value; }
        }

        /// <value>
        /// If this property is false, the video frame the user sees is what the hardware generated,
        /// i.e. the person in the video moves to the RIGHT when they move to the right.
        /// If this property is true, the video frame the user sees has been flipped by the system,
        /// and the person in the video moves LEFT when they move to the right.</value>
        public bool IsFlipped { get; protected set; }

        /// <summary>
        /// Compares the same five fields that GetHashCode combines, so equal instances hash alike.
        /// Keep the two lists in step.
        /// </summary>
        public bool Equals(VideoMediaType value)
        {
            if (value == null) return false;
            if (ReferenceEquals(this, value)) return true;

            return Equals(this.VideoFormat, value.VideoFormat) &&
                   Size == value.Size &&
                   StorageAR.Equals(value.StorageAR) &&
                   DisplayAR.Equals(value.DisplayAR) &&
                   IsFlipped.Equals(value.IsFlipped);
        }

        public override string ToString()
        {
            // IsFlipped is not printed, so two unequal instances can print the same text.
            return String.Format(
                "MediaType(Format {0}, Resolution {1}x{2}, StorageAR {3}/{4}, DisplayAR {5}/{6})",
                VideoFormat, Size.Width, Size.Height,
                StorageAR.Numerator, StorageAR.Denominator,
                DisplayAR.Numerator, DisplayAR.Denominator);
        }

        /// <summary>
        /// Leaves every property at its default so derived types can fill them in.
        /// </summary>
        protected VideoMediaType()
        {
        }

        /// <summary>
        /// Rebuilds from format, flip, size and pixel aspect ratio only. It is virtual so derived
        /// types can also copy their own fields.
        /// </summary>
        public virtual VideoMediaType DeepCopy()
        {
            return new VideoMediaType(
                VideoFormat, 
                IsFlipped, 
                Size, 
                PixelAR);
        }

        #region Equality

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so through this overload a derived instance
            // never equals a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((VideoMediaType)obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies by the odd prime 397 before mixing in the next field, so field
            // order affects the result.
            return (((((VideoFormat.GetHashCode()*397) ^ Size.GetHashCode())*397) ^ StorageAR.GetHashCode())*397 ^ DisplayAR.GetHashCode())*397 ^ IsFlipped.GetHashCode();
        }

        #endregion
    }
}
