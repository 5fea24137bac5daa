/*
 * Pressure footprint of one foot, holding its raw and accumulated-outline islands, a read-only
 * analysis, statistics and a flag telling whether any data is present.
 */
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Model.Interfaces
{
    public interface IFootPrint
    {
        IPressureIsland PressureData { get; set; }
        IPressureIsland AccumulatedOutlineIsland { get; set; }
        IFootprintAnalysis Analysis { get; }
        PressureStats PressureStats { get; set; }
        bool HasData { get; }
    }
}
