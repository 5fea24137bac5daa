/*
 * Groups pressure islands into one cluster and keeps a combined island holding the cells of every
 * island added so far. Each Add builds a new combined island from the previous one and the new
 * island. Its cells are sorted by row and then by column.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Model.DataComputation.Stance
{
    public class PressureIslandCluster
    {
        private readonly List<IPressureIsland> _islands;
        public IPressureIsland ResultingIsland = new PressureIsland {Id = -1};
        public int Id;

        public PressureIslandCluster(int id)
        {
            _islands = new List<IPressureIsland>();
            Id = id;
        }

        public IEnumerable<IPressureIsland> Islands
        {
            get { return _islands; }
        }

        public int Count {
            get { return _islands.Count; }
        }

        public void Add(IPressureIsland island)
        {
            // The combined island is replaced rather than changed, and a cell present in both
            // inputs appears twice, because the lists are only appended and sorted.
            ResultingIsland = MergeIslands(ResultingIsland, island);

            _islands.Add(island);
        }

        private static int SortSamplesOnRowAndCol(CellSample left, CellSample right)
        {
            if (left.Row != right.Row)
            {
                return left.Row.CompareTo(right.Row);
            }
            return left.Column.CompareTo(right.Column);
        }

        private static IPressureIsland MergeIslands(IPressureIsland a, IPressureIsland b)
        {
            var merged = new List<CellSample>();
            merged.AddRange(a.Samples);
            merged.AddRange(b.Samples);
            merged.Sort(SortSamplesOnRowAndCol);

            var pressureIsland = new PressureIsland(merged) { Id = -1 };
            return pressureIsland;
        }
    }
}
