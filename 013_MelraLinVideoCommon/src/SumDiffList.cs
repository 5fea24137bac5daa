/*
 * Keeps a sliding run of sample times in Values and the gaps between consecutive ones in Diffs,
 * each with a running sum, so averages of times and intervals come without rescanning.
 */
using Nito.Collections;

namespace MelraLin.Video.Common;

sealed class SumDiffList
{
    public SumList Values { get; } = new();
    public SumList Diffs { get; } = new();

    /// <summary>
    /// For samples 10, 30, 60, Diffs holds 20 and 30 (sum 50, average 25); the first sample adds no
    /// diff.
    /// </summary>
    public void Add(long sampleTime)
    {
        if (Values.Count >= 1)
        {
            var diff = sampleTime - Values.Newest;
            Diffs.Add(diff);
        }

        Values.Add(sampleTime);
    }

    public void RemoveOldest()
    {
        Diffs.RemoveOldest();
        Values.RemoveOldest();
    }

    public void Clear()
    {
        Diffs.Clear();
        Values.Clear();
    }
}

    public sealed class SumList
    {
        /// <summary>
        /// Returns 0 on an empty list rather than dividing by zero.
        /// </summary>
        public double Average() => _samples.Count <= 0 ? 0 : (double)Sum / Count;

        public long Sum { get; private set; } = 0;

        public long Count => _samples.Count;
        public long Oldest => _samples[0];
        public long Newest => _samples[^1];

        readonly Deque<long> _samples = new();

        public void Add(long val)
        {
            _samples.AddToBack(val);
            Sum += val;
        }

        public void RemoveOldest()
        {
            var first = _samples[0];
            Sum -= first;
            _samples.RemoveFromFront();
        }

        public void Clear()
        {
            Sum = 0;
            _samples.Clear();
        }
    }
