/*
 * Describes an audio format as three collections: supported sample formats, sample rates and
 * channel layouts. Two instances are equal when each pair of collections holds the same items in
 * the same order. The hash folds the items in that same order, so equal instances get equal
 * hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.Core
{
	public class AudioFormat : IEquatable<AudioFormat>
	{
		/// <summary>
		/// The collections are stored as given and never copied, so changes the caller makes to
		/// them later show up here.
		/// </summary>
		public AudioFormat(IReadOnlyCollection<AudioFormatEnum> sampleFormats, IReadOnlyCollection<int> sampleRates, IReadOnlyCollection<ChannelLayoutEnum> channelLayouts)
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
			// SequenceEqual checks order, so rates {44100, 48000} and {48000, 44100} are not
			// equal.
			return
				other != null && SampleFormats.SequenceEqual(other.SampleFormats) &&
				SampleRates.SequenceEqual(other.SampleRates) &&
				ChannelLayouts.SequenceEqual(other.ChannelLayouts);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// An exact runtime-type match is required, so an instance of a derived type never
			// equals a base instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((AudioFormat) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Each collection folds as h*31 ^ item. For rates {44100, 48000}, the first step
				// gives 0*31 ^ 44100 = 44100, then 44100*31 ^ 48000. Unchecked lets the
				// multiplications wrap around instead of throwing.
				var hashCode = SampleFormats?.Aggregate(0, (h, f) => (h * 31) ^ f.GetHashCode()) ?? 0;
				hashCode = (hashCode * 397) ^ (SampleRates?.Aggregate(0, (h, r) => (h * 31) ^ r.GetHashCode()) ?? 0);
				hashCode = (hashCode * 397) ^ (ChannelLayouts?.Aggregate(0, (h, c) => (h * 31) ^ c.GetHashCode()) ?? 0);
				return hashCode;
			}
		}
	}
}
