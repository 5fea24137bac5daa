/*
 * Reports whether a pixel format descriptor has the palette bit set by masking its flags; the bit
 * is a single positive flag, so any nonzero result counts as paletted.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg;

public static class AVPixFmtDescriptorExtensions
{
    public static bool IsPaletted(this AVPixFmtDescriptor desc)
    {
        return (desc.flags & ffmpeg.AV_PIX_FMT_FLAG_PAL) > 0;
    }
}
