using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.HardwareVersions {
    /// <summary>
    /// Contains 2 rectangles to define the region of the pressure pad. 
    /// <para/>
    /// PressurePadBounds.Total is the area captured by pressure pad.
    /// <para/>
    /// PressurePadBounds.SensitiveArea is the inner area of the pad used to detect golf shots.
    /// </summary>
    public struct PressurePadBounds {

        /// <summary>
        /// Total pressure area.
        /// </summary>
        public SIRectangle Total;
        
        /// <summary>
        /// Inner region of the pad used to detect golf shots.
        /// </summary>
        public SIRectangle SensitiveArea;

        /// <summary>
        /// Create a PressurePadBounds defining the total and sensitive area
        /// </summary>
        public PressurePadBounds(SIRectangle total, SIRectangle sensitiveArea) {
            // Both fields must be assigned before this struct constructor returns, so each
            // overload sets Total and SensitiveArea.
            Total = total;
            SensitiveArea = sensitiveArea;
        }
        /// <summary>
        /// Create a PressurePadBounds defining the total and sensitive area
        /// </summary>
        public PressurePadBounds(SIRectangle total, SIMargins sensitiveAreaMargins) {
            Total = total;
            // The sensitive area is derived from total once, at construction; changing Total
            // afterwards does not update SensitiveArea, so reassign both together.
            SensitiveArea = SIRectangle.Crop(total, sensitiveAreaMargins);
        }
    }


}
