/*
 * Pairs one accumulated pressure island per foot; the readonly fields fix both references once the
 * constructor has run.
 */
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Model.Interfaces
{
    public class FootprintIslands
    {
        public readonly IPressureIsland LeftFootIsland;
        public readonly IPressureIsland RightFootIsland;

        /// <summary>
        /// Both arguments are stored exactly as passed.
        /// </summary>
        public FootprintIslands(IPressureIsland accLeftFootIsland, IPressureIsland accRightFootIsland)
        {
            LeftFootIsland = accLeftFootIsland;
            RightFootIsland = accRightFootIsland;
        }
    }
}
