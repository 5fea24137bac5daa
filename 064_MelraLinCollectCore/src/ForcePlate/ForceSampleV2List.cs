/*
 * Wraps a read-only sequence of ForceSampleV2 frames together with the zero sample they belong to,
 * and exposes the frames through indexing, counting and enumeration. Both constructors end in the
 * one that rejects a null frame list or a null zero. Copy builds a filtered list that keeps the
 * same zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Represents the raw ForcePlate data v2.
    /// </summary>
    public class ForceSampleV2List : IReadOnlyList<ForceSampleV2>
    {
        public static ForceSampleV2List Empty { get; } = new ForceSampleV2List(new ForceSampleV2[0], ForceSampleV2.Zero);
        
        public ForceSampleV2List(IReadOnlyList<ForceSampleV2> frames, ForceSampleV2 zero)
        {
            this.Frames = frames ?? throw new System.ArgumentNullException(nameof(frames));
            this.Zero = zero ?? throw new System.ArgumentNullException(nameof(zero));
        }
        
        /// <summary>
        /// A sequence that is already an IReadOnlyList is kept as it is; anything else is read once
        /// into a new read-only list.
        /// </summary>
        public ForceSampleV2List(IEnumerable<ForceSampleV2> frames, ForceSampleV2 zero) : this (frames as IReadOnlyList<ForceSampleV2> ?? frames.ToList().AsReadOnly(), zero)
        {
        }

        public ForceSampleV2List Copy(System.Func<ForceSampleV2, bool> predicate = null)
        {
            // Used when no predicate is given, so Copy(null) keeps every frame.
            bool All(ForceSampleV2 s) => true;
            return new ForceSampleV2List(Frames.Where(predicate ?? All), Zero);
        }

        public int Count => Frames.Count;

        public IReadOnlyList<ForceSampleV2> Frames { get; }

        public ForceSampleV2 Zero { get; }

        public ForceSampleV2 this[int index] => Frames[index];

        public IEnumerator<ForceSampleV2> GetEnumerator()
        {
            return Frames.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
