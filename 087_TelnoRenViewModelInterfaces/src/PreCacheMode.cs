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
}
