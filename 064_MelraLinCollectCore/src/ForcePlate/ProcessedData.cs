/*
 * Wraps processed force frames as read-only lists for version 1 and version 2 samples, each
 * carrying the zero level the frames refer to. Count, the indexer and enumeration all forward to
 * Frames. The IEnumerable constructors reuse the input when it is already an IReadOnlyList and
 * otherwise take a one-time copy, then hand off to the list constructor, which rejects null
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Collect.Core.ForcePlate
{
    public class ForceDataV1 : IReadOnlyList<ForceSampleV1>
    {
        public ForceDataV1(IReadOnlyList<ForceSampleV1> frames, ForceSampleV1 zeroLevel)
        {
            Frames = frames ?? throw new ArgumentNullException(nameof(frames));
            ZeroLevel = zeroLevel;
        }

        /// <summary>
        /// An array passes through as is because arrays implement IReadOnlyList, so later writes to
        /// it show here; a lazy query is evaluated once by ToList. A null argument makes ToList
        /// throw before the null check in the other constructor.
        /// </summary>
        public ForceDataV1(IEnumerable<ForceSampleV1> frames, ForceSampleV1 zeroLevel)
            : this((frames as IReadOnlyList<ForceSampleV1> ?? frames.ToList().AsReadOnly()), zeroLevel)
        {
        }

        /// <summary>
        /// A single shared instance with no frames and ForceSampleV1.Zero as its zero level.
        /// </summary>
        public static ForceDataV1 Empty { get; } = new ForceDataV1(new ForceSampleV1[0], ForceSampleV1.Zero);

        public int Count => Frames.Count;

        public IReadOnlyList<ForceSampleV1> Frames { get; }

        public ForceSampleV1 ZeroLevel { get; }

        public ForceSampleV1 this[int index] => Frames[index];

        public IEnumerator<ForceSampleV1> GetEnumerator()
        {
            return Frames.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ForceDataV2 : IReadOnlyList<ForceSampleV2>
    {
        public ForceDataV2(IReadOnlyList<ForceSampleV2> frames, ForceSampleV2 zero)
        {
            Frames = frames ?? throw new ArgumentNullException(nameof(frames));
            // Unlike ForceDataV1, a null zero level is rejected here.
            Zero = zero ?? throw new ArgumentNullException(nameof(zero));
        }

        public ForceDataV2(IEnumerable<ForceSampleV2> frames, ForceSampleV2 zero)
            : this((frames as IReadOnlyList<ForceSampleV2> ?? frames.ToList().AsReadOnly()), zero)
        {
        }

        public static ForceDataV2 Empty { get; } = new ForceDataV2(new ForceSampleV2[0], ForceSampleV2.Zero);

        public int Count => Frames.Count;

        public IReadOnlyList<ForceSampleV2> Frames { get; }

        public ForceSampleV2 Zero { get; }

        public ForceSampleV2 this[int index] => Frames[index];

        public IEnumerator<ForceSampleV2> GetEnumerator()
        {
            return Frames.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// With no predicate, every frame is kept. Otherwise only the frames that match are kept,
        /// for example a filter on time keeps just that window. The result is a new ForceDataV2
        /// with the same Zero, and this instance is left as it was.
        /// </summary>
        public ForceDataV2 Copy(Func<ForceSampleV2, bool> predicate = null)
        {
            return new ForceDataV2(Frames.Where(predicate ?? (s => true)), Zero);
        }
    }
}
