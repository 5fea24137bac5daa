/*
 * Stance worked out from pressure pad data. It holds a footprint for each foot, the orientation,
 * and the width, depth and angle in both numeric and string form, as well as a center point. It
 * also keeps the source frame, the accumulated islands and the pressure statistics.
 */
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Interfaces
{
    public interface IStanceInfo
    {
        bool IsValid { get; }
        bool HasData { get; }

        IFootPrint LeftFoot { get; }
        IFootPrint RightFoot { get; }

        // Stance Info
        StanceOrientation Orientation { get; }
        /// <summary>
        /// These preformatted strings are separate from the numeric StanceWidth, StanceDepth and
        /// StanceAngle values below.
        /// </summary>
        string AngleString { get; }
        string WidthString { get; }
        string DepthString { get; }

        SIDistance StanceWidth { get; }
        SIDistance StanceDepth { get; }
        double StanceAngle { get; }

        // Stance center
        SIDistance2D Center { get; }

        IPressureSample Frame { get; set; }
        
        /// <summary>
        /// This property is settable, but the FootprintIslands object it holds fixes both of its
        /// islands at construction.
        /// </summary>
        FootprintIslands AccumulatedFootprintIslands { get; set; }
        PressureStats PressureStats { get; }
    }
}
