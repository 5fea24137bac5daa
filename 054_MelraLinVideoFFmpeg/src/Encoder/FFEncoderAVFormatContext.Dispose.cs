using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe partial class FFEncoderAVFormatContext
{
    /// <summary>
    /// Frees the output format context and its streams, on both dispose paths (it is native memory).
    /// The output file is closed by FFEncoderOutputFile, which is disposed first. Later calls do
    /// nothing.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            if (_avFormatContext != null)
            {
                ffmpeg.avformat_free_context(_avFormatContext);
                _avFormatContext = null;
            }
        }
        finally
        {
            _disposed = true;
        }
    }
}
