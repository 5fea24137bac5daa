/*
 * Pairs a position with a non-null VideoSource and gives it value equality, so two instances with
 * the same position and an equal source compare and hash alike.
 */
using System;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Analysis;

public sealed class OpenVideoSource(int position, VideoSource videoSource) : IEquatable<OpenVideoSource>
{
    public int Position { get; } = position;
    public VideoSource VideoSource { get; } = videoSource ?? throw new ArgumentNullException(nameof(videoSource));

    public bool Equals(OpenVideoSource? other)
    {
        return other is not null && Position == other.Position && Equals(VideoSource, other.VideoSource);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((OpenVideoSource)obj);
    }

    public override int GetHashCode()
    {
        // Multiplying the position by 397 before the XOR keeps it from cancelling against the
        // source hash; position 2 contributes 794.
        return (Position * 397) ^ VideoSource.GetHashCode();
    }
}
