/*
 * Holds the outline of one island as a sequence of 2D distances, exposed read-only through
 * Segments.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;


namespace TelnoRen.Model.DataComputation.Stance
{
    public class IslandOutline : IIslandOutline
    {
        private readonly List<SIDistance2D> _segments;

        public IslandOutline()
        {
            _segments = new List<SIDistance2D>();
        }

        /// <summary>
        /// The given list is stored, not copied, so later changes to it show through Segments.
        /// </summary>
        public IslandOutline(List<SIDistance2D> s)
        {
            _segments = s;
        }

        public IEnumerable<SIDistance2D> Segments
        {
            get { return _segments; }
        }
    }
}
