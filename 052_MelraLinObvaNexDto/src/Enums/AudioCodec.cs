/*
 * Audio codecs a clip or stream can carry; None, value 0, is the unset default.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum AudioCodec
    {
        None = 0,
        PCM = 1,
        AAC = 2,
        FLAC = 3,
        ALAC = 4,
        MP3 = 5,
        MP4 = 6,
        Vorbis = 7,
        WMA = 8,
    }
}
