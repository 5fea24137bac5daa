/*
 * Gives the data-visuals settings panel a constant state: force-vector settings enabled, pressure
 * and moment-arm settings disabled, and both menu entries available. Data, the introduction popup
 * and the settings are always reported as present. Only the moment-arm child is built; the
 * pressure-distribution and force-vector children read as null.
 */
using TelnoRen.ViewModel.Design.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using System.Reactive.Disposables;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals;

public sealed class DataVisualsSettingsDesignVM : IDataVisualsSettingsVM
{
    public DataVisualsSettingsDesignVM()
    {
        IsForceVectorsSettingsEnabled = true;
        IsPressureDistributionSettingsEnabled = false;
        IsMomentArmSettingsEnabled = false;

        IsForceVectorsAvailableInDataVisualsMenu = true;
        IsMomentArmAvailableInDataVisualsMenu = true;
        // Created once here, so every read of MomentArm returns the same instance.
        MomentArm = new MomentArmSettingsDesignVM();
    }

    public bool IsDataAvailable => true;
    public bool IsForceVectorsSettingsEnabled { get; set; }
    public bool IsPressureDistributionSettingsEnabled { get; set; }
    public bool IsMomentArmSettingsEnabled { get; set; }
    public bool ShowIntroductionPopup => true;
    public bool ShowSettings => true;
    public bool IsForceVectorsAvailableInDataVisualsMenu { get; }
    public bool IsMomentArmAvailableInDataVisualsMenu { get; }
    public IPressureDistributionSettingsVM? PressureDistributionSettings => null;

    public IForceVectorSettingsVM? ForceVectors => null;

    public IMomentArmSettingsVM? MomentArm { get; }

    /// <summary>
    /// The only settable child; it starts null and keeps whatever is assigned, and as a plain
    /// auto-property it notifies no binding when changed.
    /// </summary>
    public ICalibrationVM? Calibration { get; set; }

    public void Dispose()
    {
    }
}
