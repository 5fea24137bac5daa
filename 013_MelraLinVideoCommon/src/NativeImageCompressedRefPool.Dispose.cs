namespace MelraLin.Video.Common;

public sealed partial class NativeImageCompressedRefPool
{
    private bool _isDisposed;

    /// <summary>
    /// Drops the owning reference to the image pool, which disposes the pool.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _imagePool.Dispose();
    }
}
