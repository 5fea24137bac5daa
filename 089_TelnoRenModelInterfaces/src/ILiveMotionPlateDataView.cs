using System;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using UnitsNet;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Initial data for a swing that is used by the live view models.
    /// </summary>
    public interface ILiveMotionPlateDataView : IDisposable
    {
        /// <summary>
        /// Center of pressure for the current data, read alongside the stance values below.
        /// </summary>
        CenterOfPressureView CenterOfPressure { get; }

        /// <summary>
        /// Contains current computed stance for the pressure system.
        /// </summary>
        PressureSampleWithStanceInfo CurrentStance { get; }

        /// <summary>
        /// Raised on the backend thread when data is updated.
        /// </summary>
        event Action<ILiveMotionPlateDataView> DataUpdated;

        /// <summary>
        /// Current stance to be used relative to for current frame calculations.
        /// </summary>
        IStanceInfo CurrentBaseStance { get; }

        /// <summary>
        /// Size of the pressure plate as a UnitsNet length, so callers need not assume a unit.
        /// </summary>
        Length2d Dimensions { get; }
    }
}
