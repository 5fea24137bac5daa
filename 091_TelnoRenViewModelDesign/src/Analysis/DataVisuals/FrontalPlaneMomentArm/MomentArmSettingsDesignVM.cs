/*
 * Implements IMomentArmSettingsVM with all five flags starting true. The three display toggles
 * stay settable, while IsDataAvailable and CanShowMomentArm have no setter and remain true for the
 * object's life.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.FrontalPlaneMomentArm;

public sealed class MomentArmSettingsDesignVM : IMomentArmSettingsVM
{
    public MomentArmSettingsDesignVM()
    {
        ShowMomentArm = true;
        ShowLineOfAction = true;
        ShowDistanceLabel = true;
        IsDataAvailable = true;
        CanShowMomentArm = true;
    }

    public bool ShowMomentArm {get;set;}
    public bool ShowLineOfAction {get;set;}
    public bool ShowDistanceLabel {get;set;}
    public bool IsDataAvailable { get; }
    public bool CanShowMomentArm { get; }

    public void Dispose()
    { }
}
