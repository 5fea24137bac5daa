namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Whether the NVIDIA encoder session limit has been lifted in this process. The service that applies
/// the patch sets <see cref="IsPatched"/>; the encode scheduling reads it to decide how many NVENC
/// encodes may run at once.
/// </summary>
public static class NvidiaSessionLimitPatcher
{
    static volatile bool _isPatched;

    /// <summary>
    /// True once the session limit patch has been applied; false until then.
    /// </summary>
    public static bool IsPatched
    {
        get => _isPatched;
        set => _isPatched = value;
    }
}
