using System.Collections.Generic;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture;

// Tells an operator each hot-added camera failed to start exactly once per session. Owns the state,
// not the UI, so it works with no UI attached. The dedup happens here rather than in the view so it
// holds even when the view-model is an app-lifetime singleton that never pairs its unsubscriber.
// Identity is the device's video source.

internal sealed class AddedCameraStartFailureNotices
{
    /// <summary>
    /// Session is the _session value at Begin; an Attempt whose session or owner has since changed
    /// counts as stale.
    /// </summary>
    public readonly record struct Attempt(string Key, ICaptureModelSource Source, int Session);


    private readonly Lock _lock = new();
    /// <summary>
    /// Keys already announced in the current session; cleared by Reset.
    /// </summary>
    private readonly HashSet<string> _told = [];

    // The source whose failure the quiet each key suppresses.
    // A repeat delivery of the same part stays quiet. A device disposed and then handed to a new source is announced again.
    private readonly Dictionary<string, ICaptureModelSource> _owners = new();

    // Advanced on every Reset, folded into every Attempt
    // Lets a failed start that a session change interrupts recognize that it did
    private int _session;

    /// <summary>
    /// Registers the source as the current owner of its key, replacing any earlier source for the
    /// same camera.
    /// </summary>
    public Attempt Begin(ICaptureModelSource source)
    {
        var key = GetKey(source);
        using var _ = _lock.EnterScope();
        _owners[key] = source;
        return new Attempt(key, source, _session);
    }

    /// <summary>
    /// Removes the key only if this source still owns it, so removing an old source cannot evict
    /// its successor.
    /// </summary>
    public void Removed(ICaptureModelSource source)
    {
        var key = GetKey(source);
        using var _ = _lock.EnterScope();
        if (_owners.TryGetValue(key, out var owner) && ReferenceEquals(owner, source))
            _owners.Remove(key);
    }

    public void Reset()
    {
        using var _ = _lock.EnterScope();
        _told.Clear();
        _session++;
    }

    /// <summary>
    /// A successful current start clears the key, so a later failure of the same camera is
    /// announced again.
    /// </summary>
    public void Started(Attempt attempt)
    {
        using var _ = _lock.EnterScope();
        if (IsCurrent(attempt))
            _told.Remove(attempt.Key);
    }

    /// <summary>
    /// True only the first time a current attempt asks in a session; stale attempts are never told.
    /// </summary>
    public bool ShouldTell(Attempt attempt)
    {
        using var _ = _lock.EnterScope();
        return IsCurrent(attempt) && _told.Add(attempt.Key);
    }

    // Keyed on the camera, not the source that reported it.
    // A re-activation is a new device instance over the same hardware, so its calls reach
    // ShowCameraStartFailureOnce from a different source carrying the same camera's failure.
    // Keyed on the source, that second call bypasses the quiet and the camera is announced twice.
    // The name fallback is unreachable today because every hot-addable source is a camera.
    // Covers the day a BlackMagic device gets hot-added.
    internal static string GetKey(ICaptureModelSource source)
    {
        // For example, a video source of Type "Usb" and Identifier "42" gives the key "Usb 42".
        if (source is ICaptureModelSourceVideo { VideoDevice.VideoSource: { } video })
            return $"{video.Type} {video.Identifier}";
        return source.Name ?? source.GetType().Name;
    }

    /// <summary>
    /// Requires both the same session and the same owning source instance.
    /// </summary>
    private bool IsCurrent(Attempt attempt)
        => attempt.Session == _session && _owners.TryGetValue(attempt.Key, out var owner) && ReferenceEquals(owner, attempt.Source);
}
