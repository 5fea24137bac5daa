/*
 * Holds the sample formats, sample rates and channel layouts of an audio format and compares them
 * by value. Two instances are equal when all three collections hold the same elements in the same
 * order. The hash combines the three collections through GetHashCodeAggregate.
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.MotionCatalyst.DomainModel.Video;

public sealed class AudioFormat : IEquatable<AudioFormat>
{
    public AudioFormat(
        IReadOnlyCollection<AudioFormatEnum> sampleFormats,
        IReadOnlyCollection<int> sampleRates,
        IReadOnlyCollection<ChannelLayoutEnum> channelLayouts
    )
    {
        SampleFormats = sampleFormats;
        SampleRates = sampleRates;
        ChannelLayouts = channelLayouts;
    }

    public IReadOnlyCollection<AudioFormatEnum> SampleFormats { get; }
    public IReadOnlyCollection<int> SampleRates { get; }
    public IReadOnlyCollection<ChannelLayoutEnum> ChannelLayouts { get; }

    public bool Equals(AudioFormat other)
    {
        if (other is null)
            return false;
        // SequenceEqual is order-sensitive, so sample rates {44100, 48000} and {48000, 44100} make
        // unequal formats even though they hold the same values.
        return SampleFormats.SequenceEqual(other.SampleFormats)
           && SampleRates.SequenceEqual(other.SampleRates)
           && ChannelLayouts.SequenceEqual(other.ChannelLayouts);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;
        return Equals((AudioFormat)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Hashes the elements of the three collections in order, multiplying by 397 between
            // terms. Overflow wraps because of unchecked.
            return ((SampleFormats?.GetHashCodeAggregate() ?? 0) * 397
                    ^ (SampleRates?.GetHashCodeAggregate() ?? 0)) * 397
                 ^ (ChannelLayouts?.GetHashCodeAggregate() ?? 0);
        }
    }
}
