using System;

namespace MelraLin.Video.MediaInfo
{
    /// <summary>
    /// What <see cref="MediaInfoHelper"/> read about one video stream of a file.
    /// </summary>
    public sealed class MediaInfoVideoStream
    {
        public int Width { get; init; }

        public int Height { get; init; }

        /// <summary>
        /// Stream duration; the container's duration when the stream gives none.
        /// </summary>
        public TimeSpan Duration { get; init; }

        /// <summary>
        /// Clockwise rotation in degrees (0..360) a player has to apply to show the picture upright.
        /// </summary>
        public double Rotation { get; init; }

        /// <summary>
        /// "Progressive" or "Interlaced"; null when the file does not say.
        /// </summary>
        public string ScanType { get; init; }

        /// <summary>
        /// "TFF" (top field first) or "BFF" (bottom field first); null when the file does not say.
        /// </summary>
        public string ScanOrder { get; init; }

        public bool IsScanOrderKnown => ScanOrder != null;

        public bool IsInterlaced => string.Equals(ScanType, "Interlaced", StringComparison.OrdinalIgnoreCase);

        public bool IsTopFieldFirst => string.Equals(ScanOrder, "TFF", StringComparison.OrdinalIgnoreCase);
    }
}
