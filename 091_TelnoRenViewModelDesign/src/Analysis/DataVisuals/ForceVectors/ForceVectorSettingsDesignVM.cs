/*
 * Implements IForceVectorSettingsVM with settable display flags and a MomentArmSettingsDesignVM as
 * its moment-arm child, so the moment-arm settings built in that class come with every instance.
 * Dispose does nothing.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.ViewModel.Design.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.ForceVectors;

public class ForceVectorSettingsDesignVM : IForceVectorSettingsVM
{
    #region Construction/destruction

    /// <summary>
    /// MomentArm has no setter, so this constructor is the only place it is assigned.
    /// </summary>
    public ForceVectorSettingsDesignVM() => MomentArm = new MomentArmSettingsDesignVM();

    #endregion Construction/destruction

    public bool ShowForceVectors { get; set; }
    public bool ShowCoordinateSystem { get; } = true;
    public bool ShowForceVectorDecomposition { get; set; }
    public DataVisualsArrowSizeEnum Size { get; set; }

    /// <summary>
    /// Neither force view model is assigned here, so both read as null until a caller sets them.
    /// </summary>
    public IForcesCombinedVM ForcesCombined { get; set; }
    public IForcesPerFootVM ForcesPerFoot { get; set; }
    public IMomentArmSettingsVM? MomentArm { get; }
    public bool IsMomentArmAvailableInDataVisualsMenu { get; } = true;

    public void Dispose()
    { }
}
