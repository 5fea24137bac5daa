using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Utilities.Math;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// XML serialized Debug Settings
/// </summary>
[Serializable]
public class DebugSettings : SettingsFile<DebugSettings>
{
    /// <summary>
    /// These backing fields add no logic; the matching properties read and write them directly.
    /// </summary>
    private bool _enableDebugViewer;
    private bool _enableSaveRawFrame;
    private bool _enableTakeBasedHardwareSystem;
    private bool _enableSimulatedHardwareSystem;
    private bool _enableRawVideoEncoder;

    /// <summary>
    /// Initializes a new instance of the <see cref="DebugSettings"/> class with default values.
    /// </summary>
    public DebugSettings()
    {
        // Nested settings objects are created here so a missing XML element still leaves a usable
        // instance rather than null.
        COGBoxDebugSettings = new COGBoxDebugSettings();
        DataVisualsDebugSettings = new DataVisualsDebugSettings();

        LogPerformance = false;
        LogUsageOfOtherApplications = false;
        UseCustomPlaybackPressureFilterNoise = false;
        UseCustomLivePressureFilterNoise = false;
        ShowDataBoxDebugInfo = false;
        EnableRawDataboxes = false;
        AlwaysShowPressureBasedCop = false;
        UseRepositoryIntegrityCheck = false;
        UseRepositoryMethodLogging = false;
        EnableDebugViewer = false;
        TestDeviceTakeIndex = 0;
        // Default plate version used by the simulated hardware system when the file does not set
        // one.
        SimulatedHardwareSystemSensorPlateVersion = 15;
        UseFakeLaunchMonitorDevices = false;
        DumpNativeExceptions = false;
        DumpManagedExceptions = false;
        EnablePreviewFeatures = false;
        EnableTakeBasedHardwareSystem = false;
        PressurePadMultiplierSettings = new PressurePadMultiplierSettings();
        CustomFilterValueNoise = new AreaNoiseFilter2DParameters();
        // Keeps at most five take analyzers cached by default; larger values hold more takes in
        // memory.
        TakeAnalysisCacheSize = 5;
        // Simulated force plates start empty so loaded entries are not appended after defaults;
        // GetSimulatedForcePlateSettings fills the left, right and back slots on demand.
        SimulatedForcePlates = new List<SimulatedForcePlateSettings>();
        // Simulated pressure pads start empty for the same reason; GetSimulatedPressurePadSettings
        // fills the left and right slots on demand.
        SimulatedPressurePads = new List<SimulatedPressurePadSettings>();
        // Virtual device lists start empty so callers can add to them without a null check.
        VirtualForcePlates = new List<SerializedVirtualForcePlate>();
        VirtualPressurePads = new List<SerializedVirtualPressurePad>();
        VirtualTorbetroAmps = new List<SerializedVirtualTorbetroAmp>();
    }

    /// <summary>
    /// Enable TakeBasedHardwareSystem (primarily used for testing purposes)
    /// </summary>
    public bool EnableTakeBasedHardwareSystem
    {
        get { return _enableTakeBasedHardwareSystem; }
        set { _enableTakeBasedHardwareSystem = value; }
    }

    /// <summary>
    /// Enable SimulatedHardwareSystem (primarily used for testing purposes)
    /// </summary>
    public bool EnableSimulatedHardwareSystem
    {
        get { return _enableSimulatedHardwareSystem; }
        set { _enableSimulatedHardwareSystem = value; }
    }

    /// <summary>
    /// Enable Preview Features
    /// </summary>
    public bool EnablePreviewFeatures { get; set; }

    /// <summary>
    /// Enable a secondary raw video encoding system (primarily used for testing).
    /// </summary>
    public bool EnableRawVideoEncoder
    {
        get { return _enableRawVideoEncoder; }
        set { _enableRawVideoEncoder = value; }
    }

    /// <summary>Sets the <see cref="MelraLin.Collect.Core.PressurePad.PressureNoiseFilter"/> for playback.</summary>
    [XmlElement("UseCustomPressurePadFilterForPlayback")]
    public bool UseCustomPlaybackPressureFilterNoise { get; set; }

    /// <summary>Pressure Pad global multiplier settings</summary>
    public PressurePadMultiplierSettings PressurePadMultiplierSettings { get; set; }

    /// <summary>Debug view for the COGBox.</summary>
    public COGBoxDebugSettings COGBoxDebugSettings { get; set; }

    /// <summary>Establishes Debug View for Data Visuals when enabled.</summary>
    public DataVisualsDebugSettings DataVisualsDebugSettings { get; set; }

    /// <summary>If set to true and two pressure pads exist, the Blend COP will be the  same as the PressureBased COP.</summary>
    public bool AlwaysShowPressureBasedCop { get; set; }


    /// <summary>Sets the <see cref="MelraLin.Collect.Core.PressurePad.PressureNoiseFilter"/> for on site captures.</summary>
    [XmlElement("UseLiveCustomPressurePadFilter")]
    public bool UseCustomLivePressureFilterNoise { get; set; }

    /// <summary> The type of filter to apply.</summary>
    [XmlElement("FilterType")]
    public PressureNoiseFilterTypeEnum CustomFilterTypeNoise { get; set; }

    /// <summary>Sets the <see cref="MelraLin.Collect.Core.PressurePad.PressureThresholdFilter"/> for on site captures.</summary>
    public bool UseCustomLivePressureFilterThreshold { get; set; }

    /// <summary>Enable the debug viewer.</summary>
    public bool EnableDebugViewer
    {
        get { return _enableDebugViewer; }
        set { _enableDebugViewer = value; }
    }

    /// <summary>Number of simulated stations from normal hardware system.</summary>
    public int NumSimulatedStations { get; set; } = 1;

    /// <summary>Enable save raw frame.</summary>
    public bool EnableSaveRawFrame
    {
        get { return _enableSaveRawFrame; }
        set { _enableSaveRawFrame = value; }
    }

    /// <summary>Logs performance to a log file when enabled.</summary>
    public bool LogPerformance { get; set; }

    /// <summary>Logs usage of other application when enabled.</summary>
    public bool LogUsageOfOtherApplications { get; set; }

    /// <summary> Enable Rawdataboxes for Force Plates </summary>
    public bool EnableRawDataboxes { get; set; }

    /// <summary> Show Databox  State Name </summary>
    public bool ShowDataBoxDebugInfo { get; set; }

    /// <summary> Use Repository Integrity Check </summary>
    public bool UseRepositoryIntegrityCheck { get; set; }

    /// <summary> Log Repository Methods </summary>
    public bool UseRepositoryMethodLogging { get; set; }

    /// <summary> Disables the PixelFormatVideoConverter. </summary>
    public bool DisablePixelFormatVideoConverter { get; set; }

    /// <summary> Enable detailed PixelFormatVideoConverter logging. </summary>
    public bool EnableDetailPixelFormatVideoConverterLogging { get; set; }

    /// <summary>Index into the normal hardware system for what specific take to use.</summary>
    public int TestDeviceTakeIndex { get; set; }

    /// <summary>Number/Version for simulated system to use.</summary>
    public int SimulatedHardwareSystemSensorPlateVersion { get; set; }

    /// <summary>Use fake launch monitor devices loaded from test data.</summary>
    public bool UseFakeLaunchMonitorDevices { get; set; }

    /// <summary>Path to a CLI file that drives takes. Not serialized.</summary>
    [XmlIgnore]
    public string TakeDrivenCliFilePath { get; set; }

    /// <summary>
    /// Enables recording of BriteTix Kit results. Debug-only.
    /// </summary>
    public bool EnableBriteTixKitRecording { get; set; }

    /// <summary>
    /// Directory used when writing BriteTix Kit recordings. Debug-only.
    /// </summary>
    public string BriteTixKitRecordingDirectory { get; set; }

    /// <summary>Dumps native exceptions to a log file.</summary>
    public bool DumpNativeExceptions { get; set; }

    /// <summary>Dumps managed exceptions to the file system.</summary>
    public bool DumpManagedExceptions { get; set; }

    /// <summary>Student id to use on start.</summary>
    public int? PreStartStudentId { get; set; }

    /// <summary> Sets the <see cref="AreaNoiseFilter2D"/>. </summary>
    [XmlElement("AreaNoiseFilter2D")]
    public AreaNoiseFilter2DParameters CustomFilterValueNoise { get; set; }

    /// <summary>
    /// Gets the <see cref="PressureFilterConfig"/> for playback.
    /// </summary>
    /// <returns></returns>
    public PressureFilterConfig GetCustomFilterSettingsPlayback()
    {
        // Each filter stays at its None config unless its own playback flag is set, so noise and
        // threshold filters switch on independently.
        var noiseFilterSetting = PressureNoiseFilterConfig.None;
        if (UseCustomPlaybackPressureFilterNoise)
        {
            // The noise filter type and parameters are shared by the playback and live configs;
            // only the enabling flags differ.
            noiseFilterSetting = new PressureNoiseFilterConfig(CustomFilterTypeNoise, CustomFilterValueNoise.Parameters);
        }

        var thresholdFilterSettings = PressureThresholdFilterConfig.None;
        // This reads the playback threshold flag, not the live one; the threshold type and value
        // are shared with the live config.
        if (UseCustomPlaybackPressurFilterThreshold)
        {
            thresholdFilterSettings = new PressureThresholdFilterConfig(CustomFilterTypeThreshold, CustomFilterValueThreshold);
        }

        // No baseline correction is ever applied by these custom configs.
        return new PressureFilterConfig(BaselineConfig.None, noiseFilterSetting, thresholdFilterSettings);
    }

    /// <summary>
    /// Gets the <see cref="PressureFilterConfig"/> for live captures.
    /// </summary>
    /// <returns></returns>
    public PressureFilterConfig GetCustomFilterSettingsLive()
    {
        // Same build as the playback config, but gated by the live flags.
        var noiseFilterSetting = PressureNoiseFilterConfig.None;
        if (UseCustomLivePressureFilterNoise)
        {
            noiseFilterSetting = new PressureNoiseFilterConfig(CustomFilterTypeNoise, CustomFilterValueNoise.Parameters);
        }

        var thresholdFilterSettings = PressureThresholdFilterConfig.None;
        if (UseCustomLivePressureFilterThreshold)
        {
            thresholdFilterSettings = new PressureThresholdFilterConfig(CustomFilterTypeThreshold, CustomFilterValueThreshold);
        }

        return new PressureFilterConfig(BaselineConfig.None, noiseFilterSetting, thresholdFilterSettings);
    }

    /// <summary>
    /// Enables the native DirectX debug diagnostics.
    /// </summary>
    public bool EnableDxDebug { get; set; }

    /// <summary>
    /// Enables SharpDX leak detection.
    /// </summary>
    public bool EnableSharpDxLeakDetection { get; set; }


    /// <summary>
    /// Enable usage of DXGI Debug Device, Outputs live objects to Debug window using D3D11 IDXGIDebug, and forces synchronous Draw2D Drawing.
    /// </summary>
    public bool EnableDxReportLiveObjects { get; set; }

    /// <summary>Determines if there are custom filter settings.</summary>
    public bool HasCustomFilterSettingsPlayback()
    {
        // True when either playback filter is switched on, which is exactly when
        // GetCustomFilterSettingsPlayback returns something other than all None filters.
        return UseCustomPlaybackPressureFilterNoise
               || UseCustomPlaybackPressurFilterThreshold;
    }

    /// <summary>Determines if there are custom filter settings.</summary>
    public bool HasCustomFilterSettingsLive()
    {
        // True when either live filter is switched on, matching the flags checked by
        // GetCustomFilterSettingsLive.
        return UseCustomLivePressureFilterNoise
               || UseCustomLivePressureFilterThreshold;
    }

    /// <summary>Sets the <see cref="MelraLin.Collect.Core.PressurePad.PressureThresholdFilter"/> filter for playback.</summary>
    public bool UseCustomPlaybackPressurFilterThreshold { get; set; }

    /// <summary> The new custom threshold to set.</summary>
    public double CustomFilterValueThreshold { get; set; }

    /// <summary> The type of filter to apply.</summary>
    public PressureThresholdFilterTypeEnum CustomFilterTypeThreshold { get; set; }

    /// <summary>
    /// Cache size for take analysis drawer. This is the number of taken cached (i.e. the count of TakeAnalyzer's in memory).
    /// This should be a small number (1-5) to avoid caching too much memory.
    /// </summary>
    public int TakeAnalysisCacheSize { get; set; }

    /// <summary>
    /// Gets or sets the simulated force plate settings.
    /// </summary>
    public List<SimulatedForcePlateSettings> SimulatedForcePlates { get; set; }

    /// <summary>
    /// Gets the simulated <see cref="SimulatedForcePlateSettings"/> by index.
    /// </summary>
    /// <param name="plateIndex"></param>
    /// <returns></returns>
    public SimulatedForcePlateSettings GetSimulatedForcePlateSettings(int plateIndex)
    {
        // The list can be null after XML load, so it is rebuilt with the three default slots
        // before indexing.
        SimulatedForcePlates ??= new List<SimulatedForcePlateSettings>
        {
            new SimulatedForcePlateSettings(), // 0 index left
            new SimulatedForcePlateSettings(), // 1 index right
            new SimulatedForcePlateSettings(), // 2 index back
        };

        // Grows the list until plateIndex is valid, so asking for index 5 on a three-item list
        // adds three defaults. A negative index fails on the indexer below.
        while (SimulatedForcePlates.Count <= plateIndex)
        {
            SimulatedForcePlates.Add(new SimulatedForcePlateSettings());
        }

        // Returns the stored instance, so changes made by the caller stay in these settings.
        return SimulatedForcePlates[plateIndex];
    }

    /// <summary>
    /// Gets or sets the simulated pressure pad settings
    /// </summary>
    public List<SimulatedPressurePadSettings> SimulatedPressurePads { get; set; }

    /// <summary>
    /// Gets the simulated <see cref="SimulatedPressurePadSettings"/> by index.
    /// </summary>
    /// <param name="padIndex"></param>
    /// <returns></returns>
    public SimulatedPressurePadSettings GetSimulatedPressurePadSettings(int padIndex)
    {
        // Rebuilt with the two default pad slots if XML loading left the list null.
        SimulatedPressurePads ??= new List<SimulatedPressurePadSettings>
        {
            new SimulatedPressurePadSettings(), // Left
            new SimulatedPressurePadSettings(), // Right
        };

        // Pads the list with defaults until padIndex exists; the returned object is the stored
        // one.
        while (SimulatedPressurePads.Count <= padIndex)
        {
            SimulatedPressurePads.Add(new SimulatedPressurePadSettings());
        }

        return SimulatedPressurePads[padIndex];
    }

    /// <summary>Virtual force plates that a client can create programmatically.</summary>
    public List<SerializedVirtualForcePlate> VirtualForcePlates { get; set; }

    /// <summary>Virtual pressure pads that a client can create programmatically.</summary>
    public List<SerializedVirtualPressurePad> VirtualPressurePads { get; set; }

    /// <summary>Virtual torbetro amps that a client can create programmatically.</summary>
    public List<SerializedVirtualTorbetroAmp> VirtualTorbetroAmps { get; set; }
}
