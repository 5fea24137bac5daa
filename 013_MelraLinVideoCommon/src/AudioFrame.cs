/*
 * Immutable audio frame that holds raw sample bytes, a frame size, a media type, and start and end
 * media times. The constructor rejects null samples or a null media type and stores every value
 * unchanged. Equality and the hash use only the media type and the two times, so frames with
 * different samples or sizes compare equal.
 */
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Common;

public sealed class AudioFrame : IAudioFrame
{
    public AudioFrame(byte[] samples, int frameSize, AudioMediaType mediaType, TimeSpan timeStart, TimeSpan timeEnd)
    {
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        FrameSize = frameSize;
        MediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
        MediaTimeStart = timeStart;
        MediaTimeEnd = timeEnd;
    }

    public AudioMediaType MediaType { get; }
    public TimeSpan MediaTimeStart { get; }
    public TimeSpan MediaTimeEnd { get; }
    public byte[] Samples { get; }
    public int FrameSize { get; }

    public bool Equals(IAudioFrame? other)
    {
        return other is not null &&
               Equals(MediaType, other.MediaType) &&
               MediaTimeStart.Equals(other.MediaTimeStart) &&
               MediaTimeEnd.Equals(other.MediaTimeEnd);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact runtime type, so an object of another IAudioFrame type is unequal
        // here even where Equals(IAudioFrame) would accept it.
        if (obj.GetType() != GetType()) return false;
        return Equals((AudioFrame)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = MediaType?.GetHashCode() ?? 0;
            // Multiplying by 397 spreads the fields across the hash, and unchecked lets the
            // product wrap instead of throwing.
            hash = (hash * 397) ^ MediaTimeStart.GetHashCode();
            hash = (hash * 397) ^ MediaTimeEnd.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// The frame holds only a managed array, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
