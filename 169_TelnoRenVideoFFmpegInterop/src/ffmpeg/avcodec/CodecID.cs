namespace TelnoRen.Video.FFmpeg.Interop.ffmpeg.avcodec
{
    /// <summary>
    /// Codec identifiers of libavcodec; the native library hands them over as plain numbers.
    /// </summary>
    public enum CodecID
    {
        CODEC_ID_NONE = 0,
    }
}
