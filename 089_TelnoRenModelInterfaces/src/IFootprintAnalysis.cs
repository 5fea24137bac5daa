using TelnoRen.Common.Units;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Geometry derived from one footprint, expressed in SIDistance2D coordinates.
    /// </summary>
    public interface IFootprintAnalysis
    {
        // Island Outline
        IIslandOutline AccumulatedOutlineGeometry { get; set; }

        // Footprint
        double Angle { get; set; }          // angle (degrees) about vertical axis relative to SHL
        SIDistance2D ToeCenter { get; set; }        // footprint toe centers
        SIDistance2D HeelCenter { get; set; }       // footprint heel centers
        SIDistance2D Center { get; set; }           // footprint centers
        FootPressure FootPressure { get; set; }     // rough, quad metric for foot pressure
    }
}
