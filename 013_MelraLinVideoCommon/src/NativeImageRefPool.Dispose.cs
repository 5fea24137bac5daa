namespace MelraLin.Video.Common;

public sealed partial class NativeImageRefPool
{
    /// <summary>
    /// Drops this holder's reference to the image pool; the pool itself is disposed when its last
    /// reference (this one, or those of instances sharing it) is released.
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
