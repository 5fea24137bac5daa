/*
 * Collects pressure islands and keeps, in ResultingIsland, one island holding every sample of all
 * islands added so far, sorted by row and then column. Each Add builds a new merged island from
 * the previous merge plus the new island, so the added islands themselves are left unchanged.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class PressureIslandCluster
    {
        private readonly List<PressureIsland> _islands;
        public PressureIsland ResultingIsland;

        public PressureIslandCluster()
        {
            _islands = new List<PressureIsland>();
            ResultingIsland = new PressureIsland();
        }

        public IEnumerable<PressureIsland> Islands
        {
            get { return _islands; }
        }

        public int Count { get { return _islands.Count; } }

        public void Add(PressureIsland island)
        {
            // Merging copies and resorts all samples gathered so far on every call, so the work
            // grows with the cluster's total size; samples shared by two islands appear twice.
            ResultingIsland = MergeIslands(ResultingIsland, island);

            _islands.Add(island);
        }

        /// <summary>
        /// Row decides first and column only breaks ties: (1,5) sorts before (2,0), and (1,2)
        /// before (1,5).
        /// </summary>
        private static int SortSamplesOnRowAndCol(GridPointSample left, GridPointSample right)
        {
            if (left.Row == right.Row)
                return left.Column.CompareTo(right.Column);
            return left.Row.CompareTo(right.Row);
        }

        private static PressureIsland MergeIslands(PressureIsland a, PressureIsland b)
        {
            var result = new PressureIsland();

            result.Samples.AddRange(a.Samples);
            result.Samples.AddRange(b.Samples);

            result.Samples.Sort(SortSamplesOnRowAndCol);

            return result;

        }

    }
}
