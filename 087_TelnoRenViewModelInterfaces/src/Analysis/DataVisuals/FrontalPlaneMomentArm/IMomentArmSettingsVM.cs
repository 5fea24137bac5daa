/*
 * Settable toggles for the moment arm, its line of action and its distance label, plus read-only
 * flags for whether data exist and whether the arm can be shown; disposable.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

public interface IMomentArmSettingsVM : IDisposable
{
 bool ShowMomentArm { get; set; }
 bool ShowLineOfAction { get; set; }
 bool ShowDistanceLabel { get; set; }
 bool IsDataAvailable { get; }
 bool CanShowMomentArm { get; }
}
