/*
 * Exposes the custom pressure noise filter values kept in the shared DebugSettings as integer
 * properties for editing. Each setter builds a copy of CustomFilterValueNoise with one member
 * changed and assigns the copy back. It then saves the whole DebugSettings and raises change
 * notification, so every edit is persisted at once.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed class DebugPressureFilterNoiseSettingsVM : ReactiveObject, IPressureNoiseFilterSettingsVM
{
    private readonly DebugSettings _debugSettings;

    public DebugPressureFilterNoiseSettingsVM(DebugSettings debugSettings)
    {
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
    }

    public int T1
    {
        // The cast to int drops any fractional part of the stored value, and T2 is read the same
        // way.
        get => (int)_debugSettings.CustomFilterValueNoise.T1;
        set
        {
            // A with expression yields a modified copy rather than changing the stored value, so
            // the result must be assigned back or the edit is lost.
            _debugSettings.CustomFilterValueNoise = _debugSettings.CustomFilterValueNoise with
            {
                T1 = value
            };
            _debugSettings.Save();
            this.RaisePropertyChanged(nameof(T1));
        }
    }

    public int T2
    {
        get => (int)_debugSettings.CustomFilterValueNoise.T2;
        set
        {
            _debugSettings.CustomFilterValueNoise = _debugSettings.CustomFilterValueNoise with
            {
                T2 = value
            };
            _debugSettings.Save();
            this.RaisePropertyChanged(nameof(T2));
        }
    }

    public int MaxDistanceCentimeters
    {
        // Stored in metres, shown in centimetres: 0.25 m reads as 25, and writing 25 stores 0.25
        // m.
        get => (int)Math.Round(_debugSettings.CustomFilterValueNoise.AreaSizeMeters * 100d);
        set
        {
            _debugSettings.CustomFilterValueNoise = _debugSettings.CustomFilterValueNoise with
            {
                AreaSizeMeters = value / 100d
            };
            _debugSettings.Save();
            this.RaisePropertyChanged(nameof(MaxDistanceCentimeters));
        }
    }

    public int MinCount
    {
        get => _debugSettings.CustomFilterValueNoise.MinAboveThresholdCount;
        set
        {
            _debugSettings.CustomFilterValueNoise = _debugSettings.CustomFilterValueNoise with
            {
                MinAboveThresholdCount = value
            };
            _debugSettings.Save();
            this.RaisePropertyChanged(nameof(MinCount));
        }
    }
}
