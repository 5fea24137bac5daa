/*
 * Holds one muxed frame: a dictionary from channel index to that channel's sample, plus one frame
 * Time that only the two-argument constructor sets.
 */
using System.Globalization;
using System.Linq;

namespace TelnoRen.Utilities.Sampling;

public sealed class FrameData<TSample> : Dictionary<int, TSample>
{
    public TimeSpan Time { get; }

    public FrameData() { }

    public FrameData(TimeSpan time, IDictionary<int, TSample> channelToSample) : base(channelToSample)
    {
        Time = time;
    }

    public ICollection<int> ChannelIndices => Keys;

    public ICollection<TSample> ChannelSamples => Values;

    public FrameData<TSample> Clone() =>
        new(Time, new Dictionary<int, TSample>(this));

    public override string ToString()
    {
        // Pairs are sorted by channel index so the text does not depend on insertion order.
        var channelString = string.Join(", ", this.OrderBy(pair => pair.Key).Select(pair => string.Format(CultureInfo.InvariantCulture, "[{0}: {1:0.##}]", pair.Key, pair.Value)));
        return string.Format(CultureInfo.InvariantCulture, "[{0}]", channelString);
    }
}
