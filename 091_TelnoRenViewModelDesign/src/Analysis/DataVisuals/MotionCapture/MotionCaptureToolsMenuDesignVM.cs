/*
 * Implements IMotionCaptureToolsMenuVM with ActiveTool starting at ConnectJoints and only the
 * skeleton toggle checked. ToggleTool and Dispose do nothing, and ClearDataVisuals is null.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureToolsMenuDesignVM : ReactiveObject, IMotionCaptureToolsMenuVM
{
    public MotionCaptureToolsMenuDesignVM()
    {}

    /// <summary>
    /// No code here links ActiveTool to the per-tool checked flags, so IsConnectJointsButtonChecked
    /// starts false even though ConnectJoints is active.
    /// </summary>
    public MotionCaptureToolsEnum ActiveTool { get; set; } = MotionCaptureToolsEnum.ConnectJoints;
    public bool IsVisible { get; }   = true;
    public bool IsSkeletonChecked { get; set; } = true;
    public bool IsCenterOfMassChecked { get; set; }
    public bool IsJointAngleButtonChecked { get; set; }
    public bool IsJointTraceButtonChecked { get; set; }
    public bool IsConnectJointsButtonChecked { get; set; }
    public bool IsMoveJointButtonChecked { get; set; }

    public ICommand? ClearDataVisuals { get; } = null;

    public void ToggleTool( MotionCaptureToolsEnum tool )
    { }

    public void Dispose()
    { }
}
