/*
 * Supplies BaseAllocator with FFmpegNativeBuffer instances, converting the requested ulong size to
 * nuint for the buffer constructor.
 */
namespace MelraLin.Video.FFmpeg;

using Utilities;

public sealed class AllocatorFFmpeg : BaseAllocator<FFmpegNativeBuffer>
{
    #region Methods

    /// <inheritdoc />
    protected override FFmpegNativeBuffer InternalAlloc(ulong size)
    {
        return new FFmpegNativeBuffer((nuint)size);
    }

    #endregion
}
