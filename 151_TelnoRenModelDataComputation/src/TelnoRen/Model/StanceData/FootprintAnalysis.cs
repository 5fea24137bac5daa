using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.StanceData
{
    /// <summary>
    /// All data in these pieces concern the data that can be captured
    /// by the pressurePlate during a presentation time.
    /// </summary>
    public class FootprintAnalysis : IFootprintAnalysis
    {
        #region IFootprintAnalysis Members

        /// <summary>
        /// This hull describes the footprint that can be captured by the pressure plate
        /// </summary>
        public IIslandOutline AccumulatedOutlineGeometry { get; set; }

        /// <summary>
        /// The angle of the footprint
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// The center of the toes.
        /// </summary>
        public SIDistance2D ToeCenter { get; set; }

        /// <summary>
        /// The center of the heel.
        /// </summary>
        public SIDistance2D HeelCenter { get; set; }

        /// <summary>
        /// The aggregate center
        /// </summary>
        public SIDistance2D Center { get; set; }

        /// <summary>
        /// The pressure of the foot
        /// </summary>
        public FootPressure FootPressure { get; set; }

        #endregion
    }

    /// <summary>
    /// One foot's pressure island, its outline island, statistics and analysis.
    /// </summary>
    public class FootPrint : IFootPrint
    {
        #region IFootPrint Members

        public IFootprintAnalysis Analysis { get; set; }

        /// <summary>
        /// False when there is no pressure island or it has no cells.
        /// </summary>
        public bool HasData
        {
            get
            {
                return PressureData != null && PressureData.Samples.Count > 0;
            }
        }

        public IPressureIsland PressureData { get; set; }
        public IPressureIsland AccumulatedOutlineIsland { get; set; }

        public PressureStats PressureStats { get; set; }

        #endregion
    }
}
