/*
 * Holds two sets of types, Live and Playback, plus a lazily built union in All, and gives value
 * equality over both sets. The constructor keeps a HashSet argument as is, sharing it with the
 * caller, and copies any other collection into a new HashSet, which drops duplicates. Equality
 * uses SetEquals, so order doesn't matter, and the hash XORs element hashes to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    public sealed class AnalysisEntryTypes : IEquatable<AnalysisEntryTypes>
    {
        private HashSet<Type> _allCache;

        public AnalysisEntryTypes(
            ICollection<Type> analysisEntriesLive,
            ICollection<Type> analysisEntriesPlayback)
        {
            ArgumentNullException.ThrowIfNull(analysisEntriesLive);
            ArgumentNullException.ThrowIfNull(analysisEntriesPlayback);

            Live = analysisEntriesLive as HashSet<Type> ?? new HashSet<Type>(analysisEntriesLive);
            Playback = analysisEntriesPlayback as HashSet<Type> ?? new HashSet<Type>(analysisEntriesPlayback);
        }

        private AnalysisEntryTypes()
        {
            Live = new HashSet<Type>();
            Playback = new HashSet<Type>();
        }

        public static AnalysisEntryTypes Empty()
        {
            return new AnalysisEntryTypes(new HashSet<Type>(), new HashSet<Type>());
        }

        public ISet<Type> All
        {
            // Built from both sets on first read and reused on later reads; a type present in both
            // sets appears once.
            get => _allCache ??= new HashSet<Type>(Live.Concat(Playback));
        }

        public ISet<Type> Live { get; }

        public ISet<Type> Playback { get; }

        public bool Equals(AnalysisEntryTypes other)
        {
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            return Live.SetEquals(other.Live) && Playback.SetEquals(other.Playback);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj.GetType() != GetType()) return false;

            return Equals((AnalysisEntryTypes) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                return (SetHash(Live) * 397) ^ SetHash(Playback);
            }
        }

        private static int SetHash(ISet<Type> set)
        {
            int hash = 0;
            foreach (var type in set)
            {
                // XOR ignores order, so equal sets hash alike; a null element adds 0.
                hash ^= type?.GetHashCode() ?? 0;
            }
            return hash;
        }
    }
}
