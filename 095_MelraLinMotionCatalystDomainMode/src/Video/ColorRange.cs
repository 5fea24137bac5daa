namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// https://www.ffmpeg.org/doxygen/4.3/pixfmt_8h.html
    /// </summary>
    public enum ColorRange
    {
        /// <summary>
        /// Reduced and MPEG share 1, and Full and JPEG share 2. Either name parses to the same
        /// value, so the name ToString returns for these values is not fixed.
        /// </summary>
        UNSPECIFIED = 0,
        Reduced = 1, //MPEG
        MPEG = 1,
        Full = 2, // JPEG
        JPEG = 2, 

        // Other names the video code uses for the same values.
        Unknown = UNSPECIFIED,
        Undefined = UNSPECIFIED,
        Limited = Reduced,
        LimitedRange = Reduced,
        Partial = Reduced,
        FullRange = Full,
        PC = Full, // computer (full) range
        Auto = UNSPECIFIED, // left for the encoder to choose
        // Names the video filters (041) use for the same values.
        Broadcast = Reduced,
        FULL = Full,
        FullRangePC = Full,
        Jpeg = JPEG,
        Range2 = Full, // the value 2
        MaybeFull = UNSPECIFIED, // range not known; may be full
        Mpeg = MPEG,
    }
}
