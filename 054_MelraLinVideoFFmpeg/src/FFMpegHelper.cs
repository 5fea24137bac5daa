/*
 * Converts FFmpeg return codes into exceptions: negative values throw FFmpegException, while zero
 * or positive values return silently.
 */
namespace MelraLin.Video.FFmpeg;

using System.Diagnostics;

public static class FFMpegHelper
{

    #region Methods

    [DebuggerHidden]
    public static void ThrowExceptionForErr(int err)
    {
        if (err < 0)
            throw new FFmpegException(err);
    }

    /// <summary>
    /// The extension form also records the failing function's name on the exception.
    /// </summary>
    [DebuggerHidden]
    public static void ThrowExceptionForErr(this int err, string function)
    {
        if (err < 0)
            throw new FFmpegException(err, function);
    }

    #endregion
}
