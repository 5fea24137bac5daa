/*
 * Holds the top-level data visuals settings, grouping the pressure distribution, force vector,
 * moment arm and calibration settings behind separate enable flags. The moment arm settings can be
 * reached both here and through ForceVectors.MomentArm, and both are typed as
 * IMomentArmSettingsVM. Calibration is the only group that is settable.
 */
using System;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;


namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals
{
    public interface IDataVisualsSettingsVM : IDisposable
    {
        bool IsDataAvailable { get; }
        bool IsForceVectorsSettingsEnabled { get; set; }
        bool IsPressureDistributionSettingsEnabled { get; set; }
        bool IsMomentArmSettingsEnabled { get; set; }
        
        bool ShowIntroductionPopup { get; }

        bool ShowSettings { get; }

        TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution.IPressureDistributionSettingsVM PressureDistributionSettings { get; }

        TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors.IForceVectorSettingsVM ForceVectors { get; }

        TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm.IMomentArmSettingsVM MomentArm { get; }

        ICalibrationVM Calibration { get; set; }

        /// <summary>
        /// These read-only values are separate from the settable enable flags above; they report
        /// whether each group is offered in the data visuals menu.
        /// </summary>
        bool IsForceVectorsAvailableInDataVisualsMenu { get; }
        bool IsMomentArmAvailableInDataVisualsMenu { get; }
    }
}
