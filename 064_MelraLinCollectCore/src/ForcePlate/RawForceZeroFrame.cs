/*
 * Raw force sample used as a zero frame, with its time always set to zero. It is built from a
 * channel-to-value map, from an existing sample, or as all-zero values for a known channel layout.
 * Index lists equal to the full V2 or V1 layout are swapped for that shared layout list.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed record RawForceZeroFrame : RawForceSample
  {
    /// <summary>
    /// Empty holds no channels; the V1 and V2 fields hold every channel of that layout with value
    /// zero.
    /// </summary>
    public static RawForceZeroFrame Empty = new RawForceZeroFrame(new Dictionary<Int32, Single>());
    public static RawForceZeroFrame EmptyZeroForV1 = new RawForceZeroFrame(ForcePlateDataChannels.V1Indices.AllChannels);
    public static RawForceZeroFrame EmptyZeroForV2 = new RawForceZeroFrame(ForcePlateDataChannels.V2Indices.AllChannels);

    protected override Type EqualityContract => typeof(RawForceZeroFrame);

    private RawForceZeroFrame(IReadOnlyList<Int32> channelIndices)
      : base(GetChannelIndices(channelIndices), channelIndices.Select(_ => 0.0f).ToArray(), TimeSpan.Zero)
    { }

    public RawForceZeroFrame(IDictionary<Int32, Single> channelToSample)
      : base(
          GetChannelIndices(channelToSample.Keys.ToList()),
          channelToSample.Values.ToArray(),
          TimeSpan.Zero
      )
    { }

    /// <summary>
    /// Returns the shared V2 list, then tries V1, only on an exact in-order match; any other
    /// sequence is returned unchanged.
    /// </summary>
    static IReadOnlyList<int> GetChannelIndices(IReadOnlyList<int> channelIndices)
    {
      if (channelIndices.SequenceEqual(ForcePlateDataChannels.V2Indices.AllChannels))
      {
        return ForcePlateDataChannels.V2Indices.AllChannels;
      }
      else if (channelIndices.SequenceEqual(ForcePlateDataChannels.V1Indices.AllChannels))
      {
        return ForcePlateDataChannels.V1Indices.AllChannels;
      }
      else
      {
        return channelIndices;
      }
    }

    /// <summary>
    /// Keeps the sample's indices and values but resets the time to zero.
    /// </summary>
    public RawForceZeroFrame(RawForceSample rawForceSample)
      : base(rawForceSample.ChannelIndices, rawForceSample.Values, TimeSpan.Zero)
    { }

    public override string ToString()
    {
      // Uses invariant culture and at most two decimals, so channel 3 holding 1.256 prints as [3:
      // 1.26].
      string KeyPair(int i) => string.Format(CultureInfo.InvariantCulture, "[{0}: {1:0.##}]", i, this[i]);
      return "Zero frame: [" + string.Join(", ", ChannelIndices.Select(i => KeyPair(i))) + "]";
    }
    protected override bool PrintMembers(StringBuilder builder)
    {
      return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public bool Equals(RawForceZeroFrame other)
    {
      return ReferenceEquals(this, other) || base.Equals(other);
    }
  }
}
