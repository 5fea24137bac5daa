/*
 * Bundles a list of WPF path segments into one value.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace TelnoRen.Logic.StanceCalculations
{
    public struct IslandOutline
    {
        public List<PathSegment> Segments;

        public IslandOutline(List<PathSegment> s)
        {
            // Stores the caller's list itself, so struct copies share it.
            Segments = s;
        }
    }
}
