/*
 * Holds one raw force-plate frame: channel numbers, a parallel float array of values, and a time.
 * A memoized table from channel number to array position lets the indexer read any channel
 * directly. Subtract tares a frame in place against a zero or average frame. WithTime makes a copy
 * that shares the same arrays, and Validate, Equals and GetHashCode check and compare frames by
 * content.
 */
using System.Text;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
namespace MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

public record RawForceSample : ITimeSample<RawForceSample>, IValidate
{
    private readonly IReadOnlyList<int> _indices;
    private readonly float[] _values;
    /// <summary>
    /// Entry c holds the position of channel c in _values, or -1 when the sample lacks c; its
    /// length is the largest channel number plus one.
    /// </summary>
    protected readonly IReadOnlyList<int> _indicesLookup;
    
    /// <summary>
    /// It has no channels and a zero time, so Validate rejects it on both counts.
    /// </summary>
    public static RawForceSample Empty { get; } = new(new int[] {}, new float[] {}, TimeSpan.Zero);
    
    private static readonly Func<IReadOnlyList<int>, int[]> CalculateIndicesLookupFunc = CalculateIndicesLookup;
    /// <summary>
    /// The comparer is the default one, which compares arrays and List&lt;int&gt; by reference, so
    /// equal but separate index lists count as different keys.
    /// </summary>
    private static readonly Func<IReadOnlyList<int>, int[]> 
        CalculateIndicesLookupMemoized = CalculateIndicesLookupFunc.ThreadsafeMemoize(EqualityComparer<IReadOnlyList<int>>.Default);
    
    public RawForceSample(IReadOnlyList<int> channelIndices, IReadOnlyList<float> values, TimeSpan time)
    {
        ArgumentNullException.ThrowIfNull(values);
        _indices = channelIndices ?? throw new ArgumentNullException(nameof(channelIndices));
        // An empty list skips the lookup because Max in CalculateIndicesLookup throws on an empty
        // sequence.
        if(_indices.Count == 0) _indicesLookup = Array.Empty<int>();
        else
        {
            _indicesLookup = CalculateIndicesLookupMemoized(_indices);
        }
        // A float[] argument is kept without copying, so the caller's array and this sample see
        // each other's changes, including those made by Subtract.
        _values = values as float[] ?? values.ToArray();
        Time = time;
        if(channelIndices.Count != values.Count)
            throw new ArgumentException($"{nameof(channelIndices)} and {nameof(values)} parameter must have same " +
                                             $"length", nameof(values));
    }

    public RawForceSample(IReadOnlyList<int> channelIndices, int[] channelIndicesLookup, 
        IReadOnlyList<float> values, TimeSpan time)
    {
        ArgumentNullException.ThrowIfNull(values);
        _indices = channelIndices ?? throw new ArgumentNullException(nameof(channelIndices));
        _indicesLookup = channelIndicesLookup;
        _values = values as float[] ?? values.ToArray();
        Time = time;
        if(channelIndices.Count != values.Count)
            throw new ArgumentException($"{nameof(channelIndices)} and {nameof(values)} parameter must have same " +
                                             $"length", nameof(values));
    }
    
    /// <summary>
    /// Example: indices {4, 5, 2, 3} give a table of length 6, [-1, -1, 2, 3, 0, 1], so channel 2
    /// maps to position 2 and channel 4 to position 0.
    /// </summary>
    public static int[] CalculateIndicesLookup(IReadOnlyList<int> indices)
    {
        var lookup = new int[indices.Max() + 1];
        for (var index = 0; index < lookup.Length; index++) lookup[index] = indices.IndexOf(index);
        return lookup;
    }
    
    public RawForceSample(IReadOnlyList<int> channelIndices, IReadOnlyList<int> channelIndicesLookup, 
        IReadOnlyList<float> values, TimeSpan time)
    {
        ArgumentNullException.ThrowIfNull(values);
        _indices = channelIndices ?? throw new ArgumentNullException(nameof(channelIndices));
        _indicesLookup = channelIndicesLookup ?? throw new ArgumentNullException(nameof(channelIndicesLookup));
        _values = values as float[] ?? values.ToArray();
        if(channelIndices.Count != values.Count)
            throw new ArgumentException($"{nameof(channelIndices)} and {nameof(values)} parameter must have same " +
                                             $"length", nameof(values));
        Time = time;
    }

    public IReadOnlyList<int> ChannelIndices => _indices;

    public IReadOnlyList<float> Values => _values;
    public TimeSpan Time { get; }

    /// <summary>
    /// Subtracts the value of indicated channels from this instance, essentially
    /// this operation would zero the weight (tare) of plate. Throws an exception if a channel included
    /// in <paramref name="avgOrZeroFrame"/> doesn't exist in the original ForceSample
    /// </summary>
    /// <param name="avgOrZeroFrame"></param>
    public void Subtract(RawForceSample avgOrZeroFrame)
    {
        var thisValues = _values;
        var zeroChannels = avgOrZeroFrame.ChannelIndices;
        var valuesCount = zeroChannels.Count;
        var currentChannels = this.ChannelIndices;
        // This is the fast path when both frames list the same channels in the same order:
        // positions line up, so values are subtracted index by index.
        if (ReferenceEquals(zeroChannels, currentChannels) || zeroChannels.SequenceEqual(currentChannels))
        {
            // For lists, use indexer for better performance
            for (var index = 0; index < valuesCount; index++)
            {
                thisValues[index] -= avgOrZeroFrame._values[index];
            }

            return;
        }
        
        // Otherwise each channel of the zero frame is found through both lookups. A channel this
        // sample lacks throws, and the channels handled before it stay subtracted.
        foreach (var zeroIndex in zeroChannels)
        {
            if(!ContainsKey(zeroIndex)) throw 
                new InvalidOperationException("Cannot subtract channels absent in the original force sample");
            this[zeroIndex] -= avgOrZeroFrame[zeroIndex];
        }
    }
    
    /// <summary>
    /// A channel missing from the sample maps to -1, and one above the table's range falls past its
    /// end, so both throw IndexOutOfRangeException.
    /// </summary>
    public float this[int channel]
    {
        get => this._values[_indicesLookup[channel]];
        private set =>
            this._values[_indicesLookup[channel]] = value;
    }

    private bool ContainsKey(int channel) => _indices.Contains(channel);

    /// <summary>
    /// Returns a new instance of <see cref="RawForceSample"/> that shares the same <see cref="Values"/> instance
    /// but has the specified time
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public RawForceSample WithTime(TimeSpan time) => new(this._indices, this._indicesLookup, this._values, time);

    public override string ToString()
    {
        // Formats each channel as [channel: value], for example "[4: 1.5], [5: 2]".
        return string.Join(", ", ChannelIndices.Select(i => $"[{i}: {this[i]}]"));
    }

    public void Validate()
    {
        Validate(true);
    }

    /// <summary>
    /// Gathers every failed check into one message and throws a single ValidationException. The
    /// count check requires at least six channels.
    /// </summary>
    public void Validate(bool validateNumberOfChannels)
    {
        StringBuilder? messages = null;
        var time = this.Time;
        if (time == TimeSpan.Zero) (messages ??= new()).AppendLine("The Time property is equal to TimeSpan.Zero");
        else if (time == TimeSpan.MinValue) (messages ??= new()).AppendLine("The Time property is equal to TimeSpan.MinValue");
        else if (time == TimeSpan.MaxValue) (messages ??= new()).AppendLine("The Time property is equal to TimeSpan.MaxValue");
        if (validateNumberOfChannels)
        {
            var numDimensions = ForcePlateDataChannels.V2_Names.Length;
            if(_indices.Count < numDimensions)
                (messages ??= new()).AppendLine("There are not values specified in this ForceSample, " +
                                                $"only {_indices.Count} values are supplied but it must be at " +
                                                $"least {numDimensions}");
        }

        if(messages is not null) throw new ValidationException(messages.ToString());
    }

    /// <summary>
    /// The lookup table is not compared. Subtract changes values in place, so a sample's equality
    /// and hash change afterwards.
    /// </summary>
    public virtual bool Equals(RawForceSample? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Compares contents, as GetHashCode hashes them.
        return (ReferenceEquals(_indices, other._indices) || _indices.SequenceEqual(other._indices))
               && _values.AsSpan().SequenceEqual(other._values)
               && Time.Equals(other.Time);
    }

    /// <summary>
    /// Hashes the channel numbers, values and time that Equals compares, so equal samples hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var index in _indices) hash.Add(index);
        foreach (var value in _values) hash.Add(value);
        hash.Add(Time);
        return hash.ToHashCode();
    }
}
