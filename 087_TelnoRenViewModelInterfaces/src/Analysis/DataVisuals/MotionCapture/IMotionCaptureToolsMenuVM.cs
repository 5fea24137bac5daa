/*
 * Tool menu for motion capture. ActiveTool holds the chosen tool, ToggleTool takes a tool to
 * switch, and each tool button has its own settable checked flag. ClearDataVisuals is the command
 * for clearing data visuals.
 */
using ReactiveUI;

using Splat;

using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureToolsMenuVM : IReactiveObject, IEnableLogger, IDisposable
{
 MotionCaptureToolsEnum ActiveTool { get; set; }

 ICommand ClearDataVisuals { get; }

 bool IsVisible { get; }

 bool IsCenterOfMassChecked { get; set; }
 bool IsSkeletonChecked { get; set; }
 bool IsJointAngleButtonChecked { get; set; }
 bool IsJointTraceButtonChecked { get; set; }
 bool IsConnectJointsButtonChecked { get; set; }
 bool IsMoveJointButtonChecked { get; set; }

 void ToggleTool(MotionCaptureToolsEnum tool);
}
