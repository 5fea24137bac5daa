/*
 * Tracks one active motion-capture tool and pairs the request method RequestCleanMoCapDataVisuals
 * with the event CleanMoCapDataVisualsRequest.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureToolsMenuModel : IDisposable
{
    IObservableProperty<MotionCaptureToolsEnum> ActiveTool { get; }
    void SetActiveTool(MotionCaptureToolsEnum motionCaptureTool);

    event Action CleanMoCapDataVisualsRequest;
    void RequestCleanMoCapDataVisuals();
}

/// <summary>
/// None is 0, so a default MotionCaptureToolsEnum value means no tool is active.
/// </summary>
public enum MotionCaptureToolsEnum
{
    None,
    JointAngle,
    JointTrace,
    ConnectJoints,
    MoveJoint
}
