namespace MelraLin.Video.ML.Base;

public sealed partial class InferenceSessionWrapper {

    /// <summary>
    /// Marks the wrapper disposed (later Run calls throw <see cref="ObjectDisposedException"/>) and releases
    /// this wrapper's share of the session; the session itself lives on while other shares hold it.
    /// </summary>
    public void Dispose() {
        if (_disposed) {
            return;
        }

        _disposed = true;
        _inferenceSession.Dispose();
    }
}
