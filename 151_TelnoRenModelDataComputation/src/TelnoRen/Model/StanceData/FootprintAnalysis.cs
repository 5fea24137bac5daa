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
}
