/*
 * Builds the playback form of the force-vector decomposition view model. It chooses the unified
 * force data that belongs to this view's viewport and passes that data to the base initializer,
 * and all other arguments go straight to the base constructor.
 */
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using System;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class ForceVectorDecompositionPlaybackVM : ForceVectorDecompositionVM
{
    public ForceVectorDecompositionPlaybackVM(
        IForceVectorSettingsModel forceVectorSettingsModel,
        IForceVectorModel forceVectorModel,
        ICalibrationViewPortVM calibrationViewPortVM,
        DataVisualViewIdentifier identifier,
        ISchedulers schedulers,
        IObservable<SportEnum> sportObservable,
        TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureViewPortVM? motionCaptureViewPortVM = default)
        : base(forceVectorSettingsModel, calibrationViewPortVM, identifier, schedulers, sportObservable, motionCaptureViewPortVM)
    {
        // Get unified force data for decomposition - select data matching this viewport identifier
        var unifiedData = identifier.ViewPort == MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.A
            ? forceVectorModel.UnifiedForceDataA
            : forceVectorModel.UnifiedForceDataB;

        // Viewport A reads UnifiedForceDataA and any other viewport reads UnifiedForceDataB; when
        // the chosen data is null, no decomposition vectors are set up here.
        if (unifiedData != null)
        {
            InitializeUnifiedDecompositionVectors(unifiedData);
        }
    }
}
