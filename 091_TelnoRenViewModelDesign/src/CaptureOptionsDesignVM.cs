/*
 * Implements the capture-options interface with plain auto-properties and a Dispose that does
 * nothing. Auto export starts enabled with a status text. Every trigger flag, threshold and volume
 * starts at its type default.
 */
using MotionCatalyst.Settings.Capture;
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// None of the setters raise PropertyChanged, so values assigned after binding are not pushed
    /// to a bound view.
    /// </summary>
    public sealed class CaptureOptionsDesignVM : ReactiveObject, ICaptureOptionsVM
    {
        public CaptureModeEnum CaptureMode { get; set; }
        public double CurrentMicVolume { get; set; }
        public bool IsJumpOffTriggerChecked { get; set; }
        public bool IsJumpOffTriggerVisible { get; set; }
        public bool IsForcePeakTriggerChecked { get; set; }
        public bool IsForcePeakTriggerVisible { get; set; }
        public bool IsCopDistributionShiftTriggerVisible { get; set; }
        public bool IsCopDistributionShiftTriggerChecked { get; set; }
        public bool IsLaunchMonitorEnabled { get; set; }
        public bool IsLaunchMonitorTriggerChecked { get; set; }
        public bool IsMicrophoneTriggerChecked { get; set; }
        public double MicThreshold { get; set; }
        /// <summary>
        /// The private setter is never used, so this stays false.
        /// </summary>
        public bool ShowNoAutoTriggerWarning { get; private set; }

        /// <summary>
        /// Pairs with AutoExportStatusText so that auto export appears switched on together with
        /// its summary text.
        /// </summary>
        public bool IsAutoExportEnabled { get; set; } = true;
        public string AutoExportStatusText { get; set; } = "Takes + Raw Data";
        public bool ActivityHasCustomizableDuration { get; set; }
        public bool ShowCountdownTrigger { get; set; }

        /// <summary>
        /// Null until assigned, so a bound list shows no countdown options by default.
        /// </summary>
        public List<ICountdownOptionEntryVm> CountdownOptionsList { get; set; }
        public ICountdownOptionEntryVm CountdownSelected { get; set; }
        public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; set; }
        public ISettingsEntryMinMaxLongVM FreeMovementTime { get; set; }
        public string LmTriggerTooltipText { get; set; }
        public string LaunchMonitorConnectionStatus { get; set; }
        public bool IsLaunchMonitorConnected { get; set; }
        public bool IsLaunchMonitorTriggerVisible { get; set; }
        public bool IsMicrophoneTriggerVisible { get; set; }
        public bool ShowTriggerLabel { get; set; }

        /// <summary>
        /// Null unless assigned.
        /// </summary>
        public ICommand OpenAutoExportSettingsCommand { get; set; }

        public void Dispose()
        { }
    }
}
