/*
 * Groups the shared force vector settings, which IDataVisualsSettingsVM exposes as ForceVectors:
 * arrow size, the combined and per-foot options, and the moment arm settings.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors
{
    public interface IForceVectorSettingsVM : IDisposable
    {
        bool ShowForceVectors { get; set; }
        /// <summary>
        /// Unlike the other two Show flags, this one is read-only, so consumers cannot toggle it
        /// through this interface.
        /// </summary>
        bool ShowCoordinateSystem { get; }
        bool ShowForceVectorDecomposition { get; set; }

        DataVisualsArrowSizeEnum Size { get; set; }

        IForcesCombinedVM ForcesCombined { get; set; }

        IForcesPerFootVM ForcesPerFoot { get; set; }
    
        TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm.IMomentArmSettingsVM MomentArm { get; }

        bool IsMomentArmAvailableInDataVisualsMenu { get; }


    }
}
