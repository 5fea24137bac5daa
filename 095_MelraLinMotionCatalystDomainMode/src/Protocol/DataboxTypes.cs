/*
 * Groups live and playback databox types and offers their union; the public constructor rejects
 * null collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    public class DataboxTypes
    {
        public DataboxTypes(ICollection<Type> liveDataboxes, ICollection<Type> playbackDataboxes)
        {
            Live = liveDataboxes ?? throw new ArgumentNullException(nameof(liveDataboxes));
            Playback = playbackDataboxes ?? throw new ArgumentNullException(nameof(playbackDataboxes));
        }

        private DataboxTypes()
        {
        }

        public static DataboxTypes Empty()
        {
            return new DataboxTypes(new List<Type>(), new List<Type>());
        }

        /// <summary>
        /// Builds a new list on each read, and Union drops duplicates, so live {A,B} with playback
        /// {B,C} gives {A,B,C}.
        /// </summary>
        public ICollection<Type> All => Live.Union(Playback).ToList();
        public ICollection<Type> Live { get; }
        public ICollection<Type> Playback { get; }
    }
}
