namespace MelraLin.Collect.Video.Capture;

public sealed partial class VideoCaptureFileEncoder
{
    /// <summary>
    /// Releases this encoder's share of the captured frames (the factory handed it its own share);
    /// repeated calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _videoFramesForInterval.Dispose();
    }
}
