/*
 * Exposes the pressure pad multiplier settings held in DebugSettings: a centre and an edge
 * multiplier for each of two pads, plus a switch that enables them. Every setter passes
 * UpdateAndSaveIfNeeded a selector for the nested field together with the new value. It then
 * raises change notification for the property unconditionally.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed class PressurePadMultiplierSettingsVM : ReactiveObject, IPressurePadMultiplierSettingsVM
{
    private readonly DebugSettings _debugSettings;

    public PressurePadMultiplierSettingsVM(DebugSettings debugSettings)
    {
        _debugSettings = debugSettings;
    }

    /// <summary>
    /// The Left properties read and write the LeftOrSinglePad fields, while the Right ones use the
    /// RightPad fields.
    /// </summary>
    public double LeftPadCenterMultiplier
    {
        get => _debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadCenterMultiplier;
        set
        {
            // The selector is a path into the nested PressurePadMultiplierSettings object rather
            // than a top-level DebugSettings member.
            _debugSettings.UpdateAndSaveIfNeeded(v => v.PressurePadMultiplierSettings.LeftOrSinglePadCenterMultiplier, value);
            this.RaisePropertyChanged(nameof(LeftPadCenterMultiplier));
        }
    }

    public double LeftPadEdgeMultiplier
    {
        get => _debugSettings.PressurePadMultiplierSettings.LeftOrSinglePadEdgeMultiplier;
        set
        {
            _debugSettings.UpdateAndSaveIfNeeded(v => v.PressurePadMultiplierSettings.LeftOrSinglePadEdgeMultiplier, value);
            this.RaisePropertyChanged(nameof(LeftPadEdgeMultiplier));
        }
    }

    public double RightPadCenterMultiplier
    {
        get => _debugSettings.PressurePadMultiplierSettings.RightPadCenterMultiplier;
        set
        {
            _debugSettings.UpdateAndSaveIfNeeded(v => v.PressurePadMultiplierSettings.RightPadCenterMultiplier, value);
            this.RaisePropertyChanged(nameof(RightPadCenterMultiplier));
        }
    }

    public double RightPadEdgeMultiplier
    {
        get => _debugSettings.PressurePadMultiplierSettings.RightPadEdgeMultiplier;
        set
        {
            _debugSettings.UpdateAndSaveIfNeeded(v => v.PressurePadMultiplierSettings.RightPadEdgeMultiplier, value);
            this.RaisePropertyChanged(nameof(RightPadEdgeMultiplier));
        }
    }

    /// <summary>
    /// The switch sits alongside the four multipliers in the same nested object, and changing it
    /// leaves their values untouched.
    /// </summary>
    public bool UsePressurePadMultipliers
    {
        get => _debugSettings.PressurePadMultiplierSettings.UsePressurePadMultipliers;
        set
        {
            _debugSettings.UpdateAndSaveIfNeeded(v => v.PressurePadMultiplierSettings.UsePressurePadMultipliers, value);
            this.RaisePropertyChanged(nameof(UsePressurePadMultipliers));
        }
    }
}
