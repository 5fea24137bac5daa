using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;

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

        public IFootPrint Clone()
        {
            var footPrint = new FootPrint
            {
                Angle = Angle,
                Center = Center,
                FootPressure = FootPressure,
                Data = Data,
            };
            return footPrint;
        }
    }
}
