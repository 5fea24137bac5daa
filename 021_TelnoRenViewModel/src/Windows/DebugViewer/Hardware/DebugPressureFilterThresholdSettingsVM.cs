/*
 * Exposes the custom pressure threshold value held in the shared DebugSettings for editing, saving
 * after every change.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed class DebugPressureFilterThresholdSettingsVM : ReactiveObject, IPressureThresholdFilterSettingsVM
{
    private readonly DebugSettings _debugSettings;

    public DebugPressureFilterThresholdSettingsVM(DebugSettings debugSettings)
    {
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
    }

    public double Value
    {
        get => _debugSettings.CustomFilterValueThreshold;
        set
        {
            // Writing a value also forces the threshold type to KilogramsForce, so after any edit
            // the stored number is paired with that type. The getter returns the value without
            // checking the type.
            _debugSettings.CustomFilterTypeThreshold = PressureThresholdFilterTypeEnum.KilogramsForce;
            _debugSettings.CustomFilterValueThreshold = value;
            _debugSettings.Save();
            this.RaisePropertyChanged(nameof(Value));
        }
    }
}
