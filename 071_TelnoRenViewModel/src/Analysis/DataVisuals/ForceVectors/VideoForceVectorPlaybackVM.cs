/*
 * Playback variant of the video force-vector view model. It passes its dependencies to the base
 * constructor, then chooses the force stream for its view port and feeds it to the base class.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public sealed class VideoForceVectorPlaybackVM : VideoForceVectorVM
{
    public VideoForceVectorPlaybackVM(IForceVectorModel forceVectorModel,
                                      IForceVectorSettingsModel  forceVectorSettingsModel,
                                      ICalibrationModel       calibrationModel,
                                      ICalibrationViewPortVM  calibrationViewPortVM,
                                      ISchedulers             schedulers,
                                      DataVisualViewIdentifier            identifier,
                                      IObservable<SportEnum>  sportObservable
                                     )
        : base(forceVectorSettingsModel, calibrationModel, calibrationViewPortVM, identifier, schedulers, sportObservable)
    {
        // View port A takes stream A; every other view port value takes stream B.
        var source = identifier.ViewPort == MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.A
                         ? forceVectorModel.UnifiedForceDataA
                         : forceVectorModel.UnifiedForceDataB;

        // The identifier is read only to choose the source; once this call returns, the instance
        // keeps no link to the unused stream.
        InitializeUnifiedVectors(source);
    }
}
