/*
 * Groups grid samples that form one pressure region and finds its centre.
 */
using System.Collections.Generic;
using TelnoRen.Common.Units;
namespace TelnoRen.Collect.Interfaces.Structures
{
    public class PressureIsland
    {
        public readonly List<GridPointSample> Samples;
        public SIDistance2D GetCenter()
        {
            // Averages the sample positions: samples at (1,2) and (3,4) sum to (4,6) and divide by
            // 2 to give (2,3).
            var result = new SIDistance2D();
            foreach (var sample in Samples)
            {
                result += sample.Position;
            }

            return result/Samples.Count;
        }

        public PressureIsland()
        {
            Samples = new List<GridPointSample>();
        }
    }
}
