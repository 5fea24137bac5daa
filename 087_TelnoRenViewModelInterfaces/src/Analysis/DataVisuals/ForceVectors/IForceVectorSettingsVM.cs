/*
 * Groups the force vector settings: display toggles, arrow size, combined and per-foot force
 * sub-models, and moment arm settings. The vector and decomposition show flags are writable.
 * Coordinate system visibility and moment arm menu availability are read-only.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForceVectorSettingsVM : IDisposable
{
    bool ShowForceVectors { get; set; }
    bool ShowCoordinateSystem { get; }
    bool ShowForceVectorDecomposition { get; set; }
    DataVisualsArrowSizeEnum Size { get; set; }
    IForcesCombinedVM ForcesCombined { get; set; }
    IForcesPerFootVM ForcesPerFoot { get; set; }
    IMomentArmSettingsVM MomentArm { get; }
    bool IsMomentArmAvailableInDataVisualsMenu { get; }
}
