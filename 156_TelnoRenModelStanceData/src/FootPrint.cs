/*
 * Holds one footprint's angle, centre, pressure data, analysis and statistics as freely settable
 * properties. HasData is true only when PressureData exists and holds at least one sample. Clone
 * builds a new FootPrint and assigns it each current property value without cloning any of those
 * values, so objects held by reference are shared between the original and the copy.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Model.StanceData
{
    /// <summary>
    /// A collection of layers along with relevant analysis and calculations performed and cached for this footprint.
    /// </summary>
    public class FootPrint : IFootPrint
    {
        public double Angle { get; set; }

        /// <summary>
        /// The center point of this footprint.
        /// </summary>
        public SIDistance2D Center { get; set; }

        public FootPressure FootPressure { get; set; }

        public FootprintUnderlyingData Data { get; set; }

        public IFootprintAnalysis Analysis { get; set; }

        public bool HasData
        {
            get
            {
                // A null PressureData and an empty sample collection both count as no data, and
                // the null check runs first so Samples is never read from null.
                return PressureData != null && PressureData.Samples.Count > 0;
            }
        }

        public IPressureIsland PressureData { get; set; }
        public IPressureIsland AccumulatedOutlineIsland { get; set; }

        public PressureStats PressureStats { get; set; }

        public IFootPrint Clone()
        {
            // StanceInfo clones each foot through this. Replacing a property on the copy leaves
            // the original alone, but changes made inside a shared object show through both.
            var footPrint = new FootPrint
            {
                Angle = Angle,
                Center = Center,
                FootPressure = FootPressure,
                Data = Data,
                Analysis = Analysis,
                PressureData = PressureData,
                AccumulatedOutlineIsland = AccumulatedOutlineIsland,
                PressureStats = PressureStats,
            };
            return footPrint;
        }
    }
}
