using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe partial class FFEncoderOutputFile
{
    /// <summary>
    /// Opens the destination file for writing as the format context's output, unless the
    /// container writes no file of its own (AVFMT_NOFILE).
    /// </summary>
    public FFEncoderOutputFile(FileInfo dstFilename, FFEncoderAVFormatContext oc)
    {
        ArgumentNullException.ThrowIfNull(dstFilename);
        _oc = oc ?? throw new ArgumentNullException(nameof(oc));

        if (!WritesNoFile)
        {
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.avio_open(&_oc.Context->pb, dstFilename.FullName, ffmpeg.AVIO_FLAG_WRITE), "avio_open");
        }
    }

    private bool WritesNoFile => (_oc.Context->oformat->flags & ffmpeg.AVFMT_NOFILE) != 0;

    /// <summary>
    /// Closes the output file (on both dispose paths, it is a native handle); the format context
    /// itself stays with FFEncoder. Later calls do nothing.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            if (_oc.Context != null && !WritesNoFile && _oc.Context->pb != null)
            {
                ffmpeg.avio_closep(&_oc.Context->pb);
            }
        }
        finally
        {
            _disposed = true;
        }
    }
}
