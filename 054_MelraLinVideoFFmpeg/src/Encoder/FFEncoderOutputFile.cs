/*
 * Wraps the output file for a format context held in _oc. Both Dispose and the finalizer go
 * through Dispose(bool).
 */
using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder;
public sealed unsafe partial class FFEncoderOutputFile : IDisposable
{
    ~FFEncoderOutputFile()
    {
        Dispose(false);
    }

    private readonly FFEncoderAVFormatContext _oc;
    private bool _disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
