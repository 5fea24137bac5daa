using System;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
///     An opened video source together with its position.
/// </summary>
public sealed class OpenVideoSource : IEquatable<OpenVideoSource>
{
    /// <summary>
    ///     Creates an opened <see cref="VideoSource"/> with a position.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="videoSource"></param>
    public OpenVideoSource(int position, VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        
        Position    = position;
        VideoSource = videoSource;
    }

    /// <summary>
    ///     Position indicating where this device has been opened. This is used to align a camera device
    ///     with where it is being displayed on the UI.
    /// </summary>
    public int Position { get; }

    /// <summary>
    ///     The current <see cref="VideoSource"/>.
    /// </summary>
    public VideoSource VideoSource { get; }

    public bool Equals(OpenVideoSource? other)
    {
        // The video sources are compared through their own Equals, so two wrappers of equal
        // sources at the same position count as equal.
        return other != null &&
               Position == other.Position &&
               Equals(VideoSource, other.VideoSource);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) 
            return false;
        if (ReferenceEquals(this, obj)) 
            return true;
        // An exact type check is used rather than "is", so equality stays symmetric. With the
        // class sealed, this only rules out other types.
        if (obj.GetType() != GetType()) 
            return false;
        
        return Equals((OpenVideoSource) obj);
    }

    public override int GetHashCode()
    {
        // Position is multiplied by the prime 397 before the XOR, so swapping two sources between
        // positions still gives different hashes. This stays consistent with Equals, which
        // compares the same two fields.
        return (Position * 397) ^ VideoSource.GetHashCode();
    }
}
