/*
 * Top-level settings for the data visuals menu, aggregating pressure distribution, force vector,
 * moment arm and calibration settings. The enable flag of each area is writable. Data
 * availability, introduction popup, settings visibility and menu availability are read-only.
 * Moment arm settings and moment arm menu availability appear both here and on
 * IForceVectorSettingsVM.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

public interface IDataVisualsSettingsVM : IDisposable
{
    bool IsDataAvailable { get; }
    bool IsForceVectorsSettingsEnabled { get; set; }
    bool IsPressureDistributionSettingsEnabled { get; set; }
    bool IsMomentArmSettingsEnabled { get; set; }
    bool ShowIntroductionPopup { get; }
    bool ShowSettings { get; }
    IPressureDistributionSettingsVM PressureDistributionSettings { get; }
    IForceVectorSettingsVM ForceVectors { get; }
    IMomentArmSettingsVM MomentArm { get; }
    /// <summary>
    /// The only sub-model property here with a setter; the other sub-models are get-only through
    /// this interface.
    /// </summary>
    ICalibrationVM Calibration { get; set; }
    bool IsForceVectorsAvailableInDataVisualsMenu { get; }
    bool IsMomentArmAvailableInDataVisualsMenu { get; }
}
