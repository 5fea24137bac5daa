/*
 * Live-data variant of the video force-vector view model. It passes every dependency except the
 * force vector model to the base constructor, then feeds the base the model's live unified force
 * stream.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class VideoForceVectorLiveVM : VideoForceVectorVM
{
    public VideoForceVectorLiveVM(IForceVectorModel forceVectorModel,
                                  IForceVectorSettingsModel  forceVectorSettingsModel,
                                  ICalibrationModel       calibrationModel,
                                  ICalibrationViewPortVM  calibrationViewPortVM,
                                  DataVisualViewIdentifier             identifier,
                                  ISchedulers             schedulers,
                                  IObservable<SportEnum>  sportObservable)
        : base(forceVectorSettingsModel, calibrationModel, calibrationViewPortVM, identifier, schedulers, sportObservable)
    {
        // Runs after the base constructor has finished. The force vector model is used only here
        // and is not stored.
        InitializeUnifiedVectors(forceVectorModel.UnifiedForceDataLive);
    }
}
