/*
 * Supplies fixed sample values for the custom hardware settings debug view, so the view can be
 * laid out without live devices. One class implements the debug view contract together with the
 * multiplier and noise filter setting contracts. Each backed property reads its private field and
 * writes through SetValue inherited from ViewModelBase. The constructor assigns samples through
 * those setters. The plate lists are empty, while both "any selected" flags are true.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class CustomHardwareSettingsDebugViewDesignVM : ViewModelBase, ICustomHardwareSettingsDebugViewVM, IPressurePadMultiplierSettingsVM, IPressureNoiseFilterSettingsVM
{
    /// <summary>
    /// T1 and T2 get the samples 100 and 1200 in the constructor; the code gives them no unit.
    /// </summary>
    private int _t1;
    private int _t2;
    private int _maxDistanceCentimeters;
    private int _minCount;
    /// <summary>
    /// The constructor never sets these three filter flags, so they keep the bool default false; of
    /// the bool settings, only UsePressurePadMultipliers is set true.
    /// </summary>
    private bool _useCustomPressurePadFilter;
    private bool _useLiveCustomPressurePadFilter;
    private double _leftPadCenterMultiplier;
    private double _leftPadEdgeMultiplier;
    private double _rightPadCenterMultiplier;
    private double _rightPadEdgeMultiplier;
    private bool _usePressurePadMultipliers;
    private bool _usePlaybackCustomPressurePadFilter;
    /// <summary>
    /// The constructor leaves this at the int default 0.
    /// </summary>
    private int _constantDelayMillisecondsToSubtract;

    public int T1
    {
        get => _t1;
        set => SetValue(ref _t1, value);
    }

    public int T2
    {
        get => _t2;
        set => SetValue(ref _t2, value);
    }

    public int MaxDistanceCentimeters
    {
        get => _maxDistanceCentimeters;
        set => SetValue(ref _maxDistanceCentimeters, value);
    }

    public int MinCount
    {
        get => _minCount;
        set => SetValue(ref _minCount, value);
    }

    public bool UseCustomPressurePadFilter
    {
        get => _useCustomPressurePadFilter;
        set => SetValue(ref _useCustomPressurePadFilter, value);
    }

    public bool UseLiveCustomPressurePadFilter
    {
        get => _useLiveCustomPressurePadFilter;
        set => SetValue(ref _useLiveCustomPressurePadFilter, value);
    }

    public bool UsePlaybackCustomPressurePadFilter
    {
        get => _usePlaybackCustomPressurePadFilter;
        set => SetValue(ref _usePlaybackCustomPressurePadFilter, value);
    }

    public int ConstantDelayMillisecondsToSubtract
    {
        get => _constantDelayMillisecondsToSubtract;
        set => SetValue(ref _constantDelayMillisecondsToSubtract, value);
    }


    /// <summary>
    /// Get-only, so the constructor is the only place these two lists are assigned.
    /// </summary>
    public ReadOnlyObservableCollection<IForcePlateDebugSettingsVM> ForcePlates { get; }
    public ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM> PressurePlates { get; }

    /// <summary>
    /// Unlike the numeric and flag settings, the selections are plain auto-properties and do not go
    /// through SetValue.
    /// </summary>
    public IForcePlateDebugSettingsVM SelectedForcePlate { get; set; }
    public IPressurePlateDebugSettingsVM SelectedPressurePlate { get; set; }
    /// <summary>
    /// Get-only and set true in the constructor even though both plate lists are empty, so panels
    /// that depend on a selected plate still appear in the designer.
    /// </summary>
    public bool IsAnyForcePlateSelected { get; }
    public bool IsAnyPressurePlateSelected { get; }

    public double LeftPadCenterMultiplier
    {
        get => _leftPadCenterMultiplier;
        set => SetValue(ref _leftPadCenterMultiplier, value);
    }

    public double LeftPadEdgeMultiplier
    {
        get => _leftPadEdgeMultiplier;
        set => SetValue(ref _leftPadEdgeMultiplier, value);
    }

    public double RightPadCenterMultiplier
    {
        get => _rightPadCenterMultiplier;
        set => SetValue(ref _rightPadCenterMultiplier, value);
    }

    public double RightPadEdgeMultiplier
    {
        get => _rightPadEdgeMultiplier;
        set => SetValue(ref _rightPadEdgeMultiplier, value);
    }

    public bool UsePressurePadMultipliers
    {
        get => _usePressurePadMultipliers;
        set => SetValue(ref _usePressurePadMultipliers, value);
    }

    /// <summary>
    /// The multiplier and noise filter panels bind to this view model's own sample values; the
    /// threshold panel stays null. The live/playback noise and threshold switches start off.
    /// </summary>
    public IPressurePadMultiplierSettingsVM PressurePadMultiplierSettings => this;
    public IPressureNoiseFilterSettingsVM DebugPressureFilterNoiseSettings => this;
    public IPressureThresholdFilterSettingsVM DebugPressureFilterThresholdSettings { get; }
    public bool UseDebugLiveCustomPressurePadFilterNoise { get; set; }
    public bool UseDebugPlaybackCustomPressurePadFilterNoise { get; set; }
    public bool UseDebugLiveCustomPressurePadFilterThreshold { get; set; }
    public bool UseDebugPlaybackCustomPressurePadFilterThreshold { get; set; }

    public CustomHardwareSettingsDebugViewDesignVM()
    {
        // The pads get different values (left 1.5 center and 1.0 edge, right 2.5 center and 1.5
        // edge), so the designer can show each multiplier field with its own number.
        T1 = 100;
        T2 = 1200;
        MinCount = 1;
        MaxDistanceCentimeters = 10;
        LeftPadCenterMultiplier = 1.5d;
        LeftPadEdgeMultiplier = 1.0d;
        RightPadCenterMultiplier = 2.5d;
        RightPadEdgeMultiplier = 1.5d;
        UsePressurePadMultipliers = true;
        // The empty List is copied into an ObservableCollection that only the read-only wrapper
        // holds, so the design model keeps no handle to add plates later.
        ForcePlates = new ReadOnlyObservableCollection<IForcePlateDebugSettingsVM>(new ObservableCollection<IForcePlateDebugSettingsVM>(new List<IForcePlateDebugSettingsVM>()));
        PressurePlates = new ReadOnlyObservableCollection<IPressurePlateDebugSettingsVM>(new ObservableCollection<IPressurePlateDebugSettingsVM>(new List<IPressurePlateDebugSettingsVM>()));
        IsAnyForcePlateSelected = true;
        IsAnyPressurePlateSelected = true;
    }
}
