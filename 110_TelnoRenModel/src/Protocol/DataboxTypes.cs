/*
 * Holds two collections of types, one for live databoxes and one for playback databoxes. The
 * public constructor rejects null for either, and Empty supplies two new empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Protocol
{
    public class DataboxTypes
    {
        private DataboxTypes()
        {
        }

        public DataboxTypes(ICollection<Type> liveDataboxes,
            ICollection<Type> playbackDataboxes)
        {
            Live = liveDataboxes ?? throw new ArgumentNullException(nameof(liveDataboxes));
            Playback = playbackDataboxes ?? throw new ArgumentNullException(nameof(playbackDataboxes));
        }

        public static DataboxTypes Empty()
        {
            return new DataboxTypes(new List<Type>(), new List<Type>());
        }

        /// <summary>
        /// Builds a new list on each read, and Union removes duplicates. For example, Live {A, B}
        /// and Playback {B, C} give {A, B, C}.
        /// </summary>
        public ICollection<Type> All => Live.Union(Playback).ToList();
        public ICollection<Type> Live { get; }
        public ICollection<Type> Playback { get; }
    }
}
