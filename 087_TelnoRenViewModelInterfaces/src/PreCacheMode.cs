namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// None, PreCache or CacheAfterRender select whether frames are cached before rendering or after
/// it.
/// </summary>
public enum PreCacheMode
{
    None,
    PreCache,
    CacheAfterRender,
    // Pre-caching of all frames (Full) or of part of them (Partial), as the present trace views read it.
    Full = 3,
    Partial = 4,
}
