/*
 * Declares the view-model contract for capture options: the capture mode, a set of automatic
 * triggers, countdown choices, launch-monitor settings and connection status, and auto-export
 * status. It extends IReactiveObject so a view can observe property changes, and IDisposable so
 * its owner releases it when done. Most triggers come as a pair of a Checked flag and a Visible
 * flag, and the setters show which of these values a view may change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MotionCatalyst.Settings.Capture;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces;

public interface ICaptureOptionsVM : IReactiveObject, IDisposable
{
    #region ICaptureOptionsViewModel Members

    CaptureModeEnum                        CaptureMode                            { get; set; }
    double                                 CurrentMicVolume                       { get; }
    bool                                   IsCopDistributionShiftTriggerVisible   { get; }
    /// <summary>
    /// Unlike the Checked flags for jump-off, force-peak, launch-monitor and microphone, this one
    /// has no setter, so a view can only read it through this interface.
    /// </summary>
    bool                                   IsCopDistributionShiftTriggerChecked   { get; }
    bool                                   IsJumpOffTriggerChecked                { get; set; }
    bool                                   IsJumpOffTriggerVisible                { get;  }
    bool                                   IsForcePeakTriggerChecked              { get; set; }
    bool                                   IsForcePeakTriggerVisible              { get; }
    bool                                   IsLaunchMonitorEnabled                 { get; set; }
    bool                                   IsLaunchMonitorTriggerChecked          { get; set; }
    bool                                   IsLaunchMonitorConnected               { get; }
    bool                                   IsLaunchMonitorTriggerVisible          { get; }
    bool                                   IsMicrophoneTriggerChecked             { get; set; }
    bool                                   IsMicrophoneTriggerVisible             { get; }
    double                                 MicThreshold                           { get; set; }
    bool                                   ShowNoAutoTriggerWarning               { get; }
    bool                                   ActivityHasCustomizableDuration        { get; }
    bool                                   ShowCountdownTrigger                   { get; }
    bool                                   ShowTriggerLabel                       { get; }
    
    /// <summary>
    /// The entries are exposed as a concrete List; CountdownSelected is the settable choice among
    /// them, which the view writes back.
    /// </summary>
    List<ICountdownOptionEntryVm>          CountdownOptionsList                   { get; }
    ICountdownOptionEntryVm                CountdownSelected                      { get; set; }
    ILaunchMonitorSettingsVM               LaunchMonitorSettings                  { get; }
    ISettingsEntryMinMaxLongVM             FreeMovementTime                       { get; }
    string                                 LmTriggerTooltipText                   { get; }
    string                                 LaunchMonitorConnectionStatus          { get; }
    
    /// <summary>
    /// Both auto-export members are read-only; the command below is the only member here that leads
    /// to the auto-export settings.
    /// </summary>
    bool                                   IsAutoExportEnabled                    { get; }
    string                                 AutoExportStatusText                   { get; }
    
    ICommand                               OpenAutoExportSettingsCommand          { get; }
    
    #endregion
}
