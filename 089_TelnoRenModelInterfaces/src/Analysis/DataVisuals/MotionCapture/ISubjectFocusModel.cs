/*
 * The factory builds a disposable focus model from frame-pose, person-detected and zoom-mode
 * streams. The model exposes a nullable focus rectangle and a has-mocap-data flag.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface ISubjectFocusModel : IDisposable
{
    IObservableProperty<FloatRect?> SubjectFocusRect { get; }
    IObservableProperty<bool> HasMocapData { get; }
}

public interface ISubjectFocusModelFactory
{
    ISubjectFocusModel Create(IObservable<PoseData> framePose, IObservable<bool> isPersonDetected,
        IObservable<VideoZoomModeEnum> zoomMode);
}
