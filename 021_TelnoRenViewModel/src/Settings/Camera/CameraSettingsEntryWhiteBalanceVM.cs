/*
 * Exposes a camera's white-balance filter settings to the UI and pushes every edit into the
 * settings object it shares with the video source. After each change it calls
 * UpdateProcessingTransforms so the processing chain picks up the new values. Child entry view
 * models are built with this object as their handler, and their edits arrive through the
 * ValueChanged overloads, which are keyed by a string tag or by the enum value chosen. Three flags
 * track auto, manual-gains and Kelvin/Tint operation, and each path that sets them leaves at most
 * one true. A measure command runs the selected auto algorithm for a few seconds and then freezes
 * the gains it found into manual mode. Dispose must be called to release the device pixel-format
 * subscription.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryWhiteBalanceVM : ReactiveObject, ICameraSettingsEntryWhiteBalanceVM,
    IHandleValueChangedHandler<float, string>, IHandleValueChangedHandler<int, string>,
    IHandleValueChangedHandler<double, string>, IHandleValueChangedHandler<string, WhiteBalanceMode>,
    IHandleValueChangedHandler<string, WhiteBalanceAutoSamplingMode>,
    IHandleValueChangedHandler<string, WhiteBalanceAdaptivePreset>,
    IHandleValueChangedHandler<string, KelvinPreset>, IDisposable
{
    private readonly VideoSource _videoSource;
    private readonly IVideoDevice? _videoDevice;
    /// <summary>
    /// Settings object taken from the video source's common settings. Every setter and ValueChanged
    /// handler writes into it, and the gain and Kelvin readouts read back from it.
    /// </summary>
    private readonly VideoWhiteBalanceFilterSettings _videoWhiteBalanceFilterSettings;
    private bool _enable;
    /// <summary>
    /// Selector for the full white-balance mode. The auto-algorithm and manual-mode selectors below
    /// carry the same enum type, and all three report through ValueChanged(string,
    /// WhiteBalanceMode, bool).
    /// </summary>
    private SettingsEntryEnumerationVM<WhiteBalanceMode> _mode;
    /// <summary>
    /// Remembers which auto algorithm to use when auto mode is switched on or a measurement runs.
    /// Its string Value is parsed back with Enum.Parse, so it must hold an enum name.
    /// </summary>
    private SettingsEntryEnumerationVM<WhiteBalanceMode> _autoAlgorithm;
    /// <summary>
    /// Remembers the manual mode to return to after a measurement. When the stored mode is an auto
    /// one, it is seeded with ManualGains.
    /// </summary>
    private SettingsEntryEnumerationVM<WhiteBalanceMode> _manualMode;
    private SettingsEntryEnumerationVM<WhiteBalanceAutoSamplingMode> _autoSamplingMode;
    private SettingsEntryEnumerationVM<WhiteBalanceAdaptivePreset> _adaptivePreset;
    private SettingsEntryEnumerationVM<KelvinPreset> _kelvinPresetSelector;
    private bool _isAutoMode;
    private bool _isManualGainsMode;
    private bool _isManualKelvinMode;
    private bool _isContinuousUpdate;
    private bool _isMeasuring;
    private bool _useBradford;
    private bool _linearizeSRgb;
    private KelvinPreset _selectedKelvinPreset;
    private ICommand? _resetToDefaultsCommand;
    private ICommand? _measureAndCorrectCommand;
    /// <summary>
    /// Subscription that keeps IsRawMode in step with the device's active pixel format. It is null
    /// when no device was passed, and Dispose releases it.
    /// </summary>
    private readonly IDisposable? _isRawModeSub;
    /// <summary>
    /// Analyzer fields holding the last values handed to OnAutomaticGainsUpdated. The interval
    /// starts at 1000 ms, which matches that method's default argument.
    /// </summary>
    private float _analyzerErrorMagnitude;
    private int _analyzerIntervalMs = 1000;
    private float _analyzerRateHz;
    private AdaptationSpeed _analyzerSpeed;
    private bool _isRawMode;

    /// <summary>
    /// Seeds every child entry and mode flag from the current filter settings. The device is
    /// optional: without it, raw-mode tracking is skipped and IsAvailable falls back to the
    /// demosaic check.
    /// </summary>
    public CameraSettingsEntryWhiteBalanceVM(VideoSource videoSource, IVideoDevice? videoDevice)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;
        _videoDevice = videoDevice;
        _videoWhiteBalanceFilterSettings = videoSource.SettingsCommon.WhiteBalanceFilterSettings;
        _videoWhiteBalanceFilterSettings = videoSource.SettingsCommon.WhiteBalanceFilterSettings;
        _enable = _videoWhiteBalanceFilterSettings.Enabled;
        _useBradford = _videoWhiteBalanceFilterSettings.UseBradford;
        _linearizeSRgb = _videoWhiteBalanceFilterSettings.LinearizeSRgb;

        // The mode selector is seeded with the stored mode unchanged, whether it is auto or
        // manual.
        _mode = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this, _videoWhiteBalanceFilterSettings.Mode);

        // When the stored mode is, for example, ManualGains, there is no auto algorithm to
        // restore, so ShadesOfGray is preselected. When it is GrayWorld, GrayWorld is kept.
        var autoAlgorithm = IsAutoModeEnum(_videoWhiteBalanceFilterSettings.Mode)
            ? _videoWhiteBalanceFilterSettings.Mode
            : WhiteBalanceMode.ShadesOfGray;
        _autoAlgorithm = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this, autoAlgorithm);

        // Mirror of the auto-algorithm seeding: an auto mode stored in settings leaves ManualGains
        // as the manual choice.
        var manualMode = !IsAutoModeEnum(_videoWhiteBalanceFilterSettings.Mode)
            ? _videoWhiteBalanceFilterSettings.Mode
            : WhiteBalanceMode.ManualGains;
        _manualMode = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this, manualMode);

        // At most one of these flags is true, because the three comparisons test mutually
        // exclusive enum values.
        _isAutoMode = IsAutoModeEnum(_videoWhiteBalanceFilterSettings.Mode);
        _isManualGainsMode = _videoWhiteBalanceFilterSettings.Mode == WhiteBalanceMode.ManualGains;
        _isManualKelvinMode = _videoWhiteBalanceFilterSettings.Mode == WhiteBalanceMode.ManualKelvinTint;

        // Sync auto mode to Continuous on startup if WB mode is Auto
        if (_isAutoMode)
            _videoWhiteBalanceFilterSettings.AutoSamplingMode = WhiteBalanceAutoSamplingMode.Continuous;

        // Initialize Kelvin preset
        _selectedKelvinPreset = null!;
        // Picks the first standard preset within 50 K of the stored temperature. For example, a
        // stored 5480 K matches a 5500 K preset because the difference of 20 is below 50.
        foreach (var preset in KelvinPreset.StandardPresets)
        {
            if (Math.Abs(preset.Kelvin - _videoWhiteBalanceFilterSettings.Kelvin) < 50)
            {
                _selectedKelvinPreset = preset;
                break;
            }
        }

        // When no preset lies within 50 K, the last entry of StandardPresets becomes the
        // selection.
        if (_selectedKelvinPreset == null)
            _selectedKelvinPreset = KelvinPreset.StandardPresets[KelvinPreset.StandardPresets.Count - 1];

        _kelvinPresetSelector = new SettingsEntryEnumerationVM<KelvinPreset>(this, _selectedKelvinPreset);

        // Each slider gets Min and Max bounds, an initial value from the settings, and a string
        // tag that routes its edits to the matching case in ValueChanged(float, …).
        GainR = new SettingsEntryFloatVM<string>(this, "GainR")
        {
            Min = 0.1f,
            Max = 10f,
            Value = _videoWhiteBalanceFilterSettings.GainR
        };

        GainG = new SettingsEntryFloatVM<string>(this, "GainG")
        {
            Min = 0.1f,
            Max = 10f,
            Value = _videoWhiteBalanceFilterSettings.GainG
        };

        GainB = new SettingsEntryFloatVM<string>(this, "GainB")
        {
            Min = 0.1f,
            Max = 10f,
            Value = _videoWhiteBalanceFilterSettings.GainB
        };

        // Updating is held true while Value is seeded. If ValueChanged runs for this tag, it then
        // sees updating set and skips UpdateGainsFromKelvinTint, so loading a stored temperature
        // does not overwrite the stored gains.
        Kelvin = new SettingsEntryFloatVM<string>(this, "Kelvin")
        {
            Min = 1500f,
            Max = 25000f,
            Updating = true
        };
        Kelvin.Value = _videoWhiteBalanceFilterSettings.Kelvin;
        Kelvin.Updating = false;

        // Same Updating guard as Kelvin, for the same reason: seeding tint must not recompute
        // gains.
        TintDuv = new SettingsEntryFloatVM<string>(this, "TintDuv")
        {
            Min = -0.05f,
            Max = 0.05f,
            Updating = true
        };
        TintDuv.Value = _videoWhiteBalanceFilterSettings.TintDuv;
        TintDuv.Updating = false;

        Shoulder = new SettingsEntryFloatVM<string>(this, "Shoulder")
        {
            Min = 0f,
            Max = 1f,
            Value = _videoWhiteBalanceFilterSettings.Shoulder
        };

        Strength = new SettingsEntryFloatVM<string>(this, "Strength")
        {
            Min = 0f,
            Max = 1f,
            Value = _videoWhiteBalanceFilterSettings.Strength
        };

        // The int-typed entries report through ValueChanged(int, …) with their string tag.
        MinkowskiP = new SettingsEntryIntVM<string>(this, "MinkowskiP")
        {
            Min = 1,
            Max = 10,
            Value = _videoWhiteBalanceFilterSettings.MinkowskiP
        };

        // Reports through ValueChanged(double, …), which acts only on the "WhitePatchPercent" tag.
        WhitePatchPercent = new SettingsEntryDoubleVM<string>(this, "WhitePatchPercent")
        {
            Min = 0.01,
            Max = 1.0,
            Value = _videoWhiteBalanceFilterSettings.WhitePatchPercent
        };

        // Both enumeration entries report through their own typed ValueChanged overloads, which
        // write the chosen enum straight into the settings.
        _autoSamplingMode =
            new SettingsEntryEnumerationVM<WhiteBalanceAutoSamplingMode>(this, _videoWhiteBalanceFilterSettings.AutoSamplingMode);
        _adaptivePreset =
            new SettingsEntryEnumerationVM<WhiteBalanceAdaptivePreset>(this, _videoWhiteBalanceFilterSettings.AdaptivePreset);

        // Interval bounds run from 100 ms to 10000 ms. MeasureAndCorrectAsync temporarily sets 250
        // ms, bypassing this entry.
        AutoSamplingIntervalMs = new SettingsEntryIntVM<string>(this, "AutoSamplingIntervalMs")
        {
            Min = 100,
            Max = 10000,
            Value = _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs
        };

        // Computed after the sampling mode may have been forced to Continuous above, so the toggle
        // reflects the value actually in effect.
        _isContinuousUpdate = _videoWhiteBalanceFilterSettings.AutoSamplingMode == WhiteBalanceAutoSamplingMode.Continuous;

        // Subscribe to device pixel format changes to adjust available controls
        _isRawModeSub = videoDevice?.WhenAnyValue(d => d.ActivePixelFormat)
            .Subscribe(v => IsRawMode = v.HasValue && v.Value.IsBayerFormat());
    }

    public SettingsEntryEnumerationVM<WhiteBalanceMode> Mode => _mode;

    /// <summary>
    /// Keys are enum names. The string comparisons in ShowMinkowskiP and ShowWhitePatchPercent and
    /// the Enum.Parse calls depend on that; the values are display labels.
    /// </summary>
    public List<KeyValuePair<string, string>> AutoModeOptions { get; } = [
        new(WhiteBalanceMode.GrayWorld.ToString(), "Gray World"),
        new(WhiteBalanceMode.ShadesOfGray.ToString(), "Shades of Gray"),
        new(WhiteBalanceMode.WhitePatchPercentile.ToString(), "White Patch")
    ];

    public List<KeyValuePair<string, string>> ManualModeOptions { get; } = [
        new(WhiteBalanceMode.ManualGains.ToString(), "Manual Gains"),
        new(WhiteBalanceMode.ManualKelvinTint.ToString(), "Kelvin/Tint")
    ];

    public SettingsEntryEnumerationVM<WhiteBalanceMode> AutoAlgorithm => _autoAlgorithm;

    public SettingsEntryEnumerationVM<WhiteBalanceMode> ManualMode => _manualMode;

    /// <summary>
    /// Keys are WhiteBalanceAdaptivePreset names. ShowAnalyzerState compares against the "Off" key.
    /// </summary>
    public List<KeyValuePair<string, string>> AdaptivePresetOptions { get; } = [
        new(WhiteBalanceAdaptivePreset.Off.ToString(), "Off"),
        new(WhiteBalanceAdaptivePreset.Conservative.ToString(), "Conservative"),
        new(WhiteBalanceAdaptivePreset.Balanced.ToString(), "Balanced"),
        new(WhiteBalanceAdaptivePreset.Aggressive.ToString(), "Aggressive")
    ];

    public SettingsEntryEnumerationVM<KelvinPreset> KelvinPresetSelector => _kelvinPresetSelector;

    /// <summary>
    /// Passes the shared static preset list through unchanged, so its order matches the one
    /// searched in the constructor.
    /// </summary>
    public IReadOnlyList<KelvinPreset> KelvinPresets => KelvinPreset.StandardPresets;

    public SettingsEntryFloatVM GainR { get; }
    public SettingsEntryFloatVM GainG { get; }
    public SettingsEntryFloatVM GainB { get; }
    public SettingsEntryFloatVM Kelvin { get; }
    public SettingsEntryFloatVM TintDuv { get; }
    public SettingsEntryFloatVM Shoulder { get; }
    public SettingsEntryFloatVM Strength { get; }
    public SettingsEntryIntVM MinkowskiP { get; }
    public SettingsEntryDoubleVM WhitePatchPercent { get; }
    public SettingsEntryEnumerationVM<WhiteBalanceAutoSamplingMode> AutoSamplingMode => _autoSamplingMode;
    public SettingsEntryEnumerationVM<WhiteBalanceAdaptivePreset> AdaptivePreset => _adaptivePreset;
    public SettingsEntryIntVM AutoSamplingIntervalMs { get; }

    /// <summary>
    /// Reads the settings directly, so it is current only when PropertyChanged is raised for it
    /// after a gain changes. F3 shows three decimals; for example, 1.23456 displays as 1.235.
    /// </summary>
    public string CurrentGainsDisplay =>
        $"R: {_videoWhiteBalanceFilterSettings.GainR:F3}  G: {_videoWhiteBalanceFilterSettings.GainG:F3}  B: {_videoWhiteBalanceFilterSettings.GainB:F3}";

    /// <summary>
    /// Writes the settings and refreshes transforms on every set, even when the value is unchanged.
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            this.RaiseAndSetIfChanged(ref _enable, value);
            _videoWhiteBalanceFilterSettings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// When the device reports a pixel format, white balance is offered for any format that is not
    /// grayscale. Otherwise availability depends on the source having demosaic settings.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            if (_videoDevice?.ActivePixelFormat != null)
                return !_videoDevice.ActivePixelFormat.Value.IsGrayFormat();
            return _videoSource.SettingsCommon.DemosaicFilterSettings != null;
        }
    }

    /// <summary>
    /// Only a change to true does any work. It forces continuous sampling, clears the other two
    /// flags, applies the selected auto algorithm to the settings and notifies every dependent
    /// property. Setting it false only clears this flag and leaves the settings Mode as it was.
    /// </summary>
    public bool IsAutoMode
    {
        get => _isAutoMode;
        set
        {
            var previousValue = _isAutoMode;
            this.RaiseAndSetIfChanged(ref _isAutoMode, value);
            if (!Equals(previousValue, _isAutoMode))
            {
                if (value)
                {
                    // Goes through the property setter rather than the field, so AutoSamplingMode
                    // is written and transforms refresh as part of this step.
                    IsContinuousUpdate = true;

                    _isManualGainsMode = false;
                    _isManualKelvinMode = false;
                    // Must run after the other flags are cleared, because UpdateModeFromToggle
                    // checks the flags in priority order and would otherwise apply a stale mode.
                    UpdateModeFromToggle();
                    this.RaisePropertyChanged(nameof(IsManualGainsMode));
                    this.RaisePropertyChanged(nameof(IsManualKelvinMode));
                    this.RaisePropertyChanged(nameof(ShowAutoSection));
                    this.RaisePropertyChanged(nameof(ShowManualGainsSection));
                    this.RaisePropertyChanged(nameof(IsKelvinTintMode));
                    this.RaisePropertyChanged(nameof(ShowMeasureButton));
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as IsAutoMode. Turning it on also records ManualGains in the manual-mode
    /// selector, so a later measurement returns to this mode.
    /// </summary>
    public bool IsManualGainsMode
    {
        get => _isManualGainsMode;
        set
        {
            var previousValue = _isManualGainsMode;
            this.RaiseAndSetIfChanged(ref _isManualGainsMode, value);
            if (!Equals(previousValue, _isManualGainsMode))
            {
                if (value)
                {
                    _isAutoMode = false;
                    _isManualKelvinMode = false;
                    _manualMode.Value = WhiteBalanceMode.ManualGains.ToString();
                    UpdateModeFromToggle();
                    this.RaisePropertyChanged(nameof(IsAutoMode));
                    this.RaisePropertyChanged(nameof(IsManualKelvinMode));
                    this.RaisePropertyChanged(nameof(ShowAutoSection));
                    this.RaisePropertyChanged(nameof(ShowManualGainsSection));
                    this.RaisePropertyChanged(nameof(IsKelvinTintMode));
                    this.RaisePropertyChanged(nameof(ShowMeasureButton));
                }
            }
        }
    }

    /// <summary>
    /// Same pattern. Switching to Kelvin/Tint also recomputes gains from the current temperature
    /// and tint through UpdateModeFromToggle.
    /// </summary>
    public bool IsManualKelvinMode
    {
        get => _isManualKelvinMode;
        set
        {
            var previousValue = _isManualKelvinMode;
            this.RaiseAndSetIfChanged(ref _isManualKelvinMode, value);
            if (!Equals(previousValue, _isManualKelvinMode))
            {
                if (value)
                {
                    _isAutoMode = false;
                    _isManualGainsMode = false;
                    _manualMode.Value = WhiteBalanceMode.ManualKelvinTint.ToString();
                    UpdateModeFromToggle();
                    this.RaisePropertyChanged(nameof(IsAutoMode));
                    this.RaisePropertyChanged(nameof(IsManualGainsMode));
                    this.RaisePropertyChanged(nameof(ShowAutoSection));
                    this.RaisePropertyChanged(nameof(ShowManualGainsSection));
                    this.RaisePropertyChanged(nameof(IsKelvinTintMode));
                    this.RaisePropertyChanged(nameof(ShowMeasureButton));
                }
            }
        }
    }

    /// <summary>
    /// Maps true to Continuous and false to Manual sampling. The settings and transforms are
    /// touched only when the value really changes.
    /// </summary>
    public bool IsContinuousUpdate
    {
        get => _isContinuousUpdate;
        set
        {
            var previousValue = _isContinuousUpdate;
            this.RaiseAndSetIfChanged(ref _isContinuousUpdate, value);
            if (!Equals(previousValue, _isContinuousUpdate))
            {
                _videoWhiteBalanceFilterSettings.AutoSamplingMode = value
                    ? WhiteBalanceAutoSamplingMode.Continuous
                    : WhiteBalanceAutoSamplingMode.Manual;
                _videoSource.UpdateProcessingTransforms();
            }
        }
    }

    /// <summary>
    /// Private setter. MeasureAndCorrectCommand observes it to disable itself while a measurement
    /// is running.
    /// </summary>
    public bool IsMeasuring
    {
        get => _isMeasuring;
        private set => this.RaiseAndSetIfChanged(ref _isMeasuring, value);
    }

    /// <summary>
    /// Not derived automatically. MeasureAndCorrectAsync raises its change alongside each
    /// IsMeasuring update.
    /// </summary>
    public string MeasureButtonText => _isMeasuring ? "Measuring..." : "Measure and Correct";

    /// <summary>
    /// Like Enable, this writes through to the settings and refreshes transforms on every set.
    /// ResetToDefaults relies on that to re-apply the default.
    /// </summary>
    public bool UseBradford
    {
        get => _useBradford;
        set
        {
            this.RaiseAndSetIfChanged(ref _useBradford, value);
            _videoWhiteBalanceFilterSettings.UseBradford = value;
            _videoWhiteBalanceFilterSettings.UseBradford = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    public bool LinearizeSRgb
    {
        get => _linearizeSRgb;
        set
        {
            this.RaiseAndSetIfChanged(ref _linearizeSRgb, value);
            _videoWhiteBalanceFilterSettings.LinearizeSRgb = value;
            _videoWhiteBalanceFilterSettings.LinearizeSRgb = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// True when the source device is streaming a Bayer/raw format.
    /// </summary>
    public bool IsRawMode
    {
        get => _isRawMode;
        private set => this.RaiseAndSetIfChanged(ref _isRawMode, value);
    }

    /// <summary>
    /// On a change to a non-null preset, a standard preset copies its temperature into the slider
    /// and the settings. A custom preset leaves the current temperature for manual editing. A null
    /// assignment only updates the field.
    /// </summary>
    public KelvinPreset SelectedKelvinPreset
    {
        get => _selectedKelvinPreset;
        set
        {
            var previousValue = _selectedKelvinPreset;
            this.RaiseAndSetIfChanged(ref _selectedKelvinPreset, value);
            if (!Equals(previousValue, _selectedKelvinPreset) && value != null)
            {
                if (!value.IsCustom)
                {
                    Kelvin.Value = value.Kelvin;
                    _videoWhiteBalanceFilterSettings.Kelvin = value.Kelvin;
                }

                this.RaisePropertyChanged(nameof(IsCustomKelvin));
                _videoSource.UpdateProcessingTransforms();
            }
        }
    }

    /// <summary>Show auto mode section (SoG, GW, PP) when auto mode is on.</summary>
    public bool ShowAutoSection => _isAutoMode;

    /// <summary>Show manual gains section when manual gains mode is selected.</summary>
    public bool ShowManualGainsSection => _isManualGainsMode;

    /// <summary>Show Kelvin/Tint controls when Kelvin/Tint mode is selected.</summary>
    public bool IsKelvinTintMode => _isManualKelvinMode;

    /// <summary>Show MinkowskiP slider when the auto algorithm is SoG.</summary>
    public bool ShowMinkowskiP => _autoAlgorithm.Value == WhiteBalanceMode.ShadesOfGray.ToString();

    /// <summary>Show WhitePatchPercent slider when the auto algorithm is white patch.</summary>
    public bool ShowWhitePatchPercent => _autoAlgorithm.Value == WhiteBalanceMode.WhitePatchPercentile.ToString();

    /// <summary>True when the selected Kelvin preset is custom.</summary>
    public bool IsCustomKelvin => _selectedKelvinPreset?.IsCustom ?? false;

    /// <summary>Show Measure button in manual gains mode.</summary>
    public bool ShowMeasureButton => _isManualGainsMode;

    /// <summary>Error magnitude from streaming adaptive analyzer.</summary>
    public float AnalyzerErrorMagnitude => _analyzerErrorMagnitude;

    /// <summary>Interval at which analyzer last ran, in milliseconds.</summary>
    public int AnalyzerIntervalMs => _analyzerIntervalMs;

    /// <summary>Current analysis rate in Hz.</summary>
    public float AnalyzerRateHz => _analyzerRateHz;

    /// <summary>Adaptation speed currently in use.</summary>
    public AdaptationSpeed AnalyzerSpeed => _analyzerSpeed;

    /// <summary>Display name for the current speed.</summary>
    public string AnalyzerSpeedDisplay => _analyzerSpeed switch
    {
        AdaptationSpeed.Stable => "Stable",
        AdaptationSpeed.Slow => "Slow",
        AdaptationSpeed.Medium => "Medium",
        AdaptationSpeed.Fast => "Fast",
        _ => "Unknown"
    };

    /// <summary>Whether analyzer state display should be shown.</summary>
    public bool ShowAnalyzerState =>
        IsAutoMode && IsContinuousUpdate && _adaptivePreset.Value != WhiteBalanceAdaptivePreset.Off.ToString();

    /// <summary>
    /// Enum values without a listed label fall back to their enum name.
    /// </summary>
    public static string GetModeDisplayName(WhiteBalanceMode mode) => mode switch
    {
        WhiteBalanceMode.ManualGains => "Manual Gains",
        WhiteBalanceMode.ManualKelvinTint => "Kelvin/Tint",
        WhiteBalanceMode.GrayWorld => "Gray World",
        WhiteBalanceMode.ShadesOfGray => "Shades of Gray",
        WhiteBalanceMode.WhitePatchPercentile => "White Patch",
        _ => mode.ToString()
    };

    /// <summary>
    /// Created lazily on first access and reused afterwards.
    /// </summary>
    public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    /// <summary>
    /// The enabling observable emits false while IsMeasuring is true, so a second measurement
    /// cannot start during the 5-second run.
    /// </summary>
    public ICommand MeasureAndCorrectCommand => _measureAndCorrectCommand ??= ReactiveCommand.CreateFromTask(
        MeasureAndCorrectAsync,
        this.WhenAnyValue(x => x.IsMeasuring, m => !m));

    /// <summary>
    /// Takes analyzer statistics as arguments but reads the gains from the shared settings, so
    /// those must already hold the new gains when this is called. The defaults describe an idle
    /// analyzer: zero error, 1000 ms interval, Stable speed.
    /// </summary>
    public void OnAutomaticGainsUpdated(float errorMagnitude = 0, int intervalMs = 1000, float rateHz = 0,
        AdaptationSpeed speed = AdaptationSpeed.Stable)
    {
        GainR.Value = _videoWhiteBalanceFilterSettings.GainR;
        GainG.Value = _videoWhiteBalanceFilterSettings.GainG;
        GainB.Value = _videoWhiteBalanceFilterSettings.GainB;
        _analyzerErrorMagnitude = errorMagnitude;
        _analyzerIntervalMs = intervalMs;
        _analyzerRateHz = rateHz;
        _analyzerSpeed = speed;
        this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
        this.RaisePropertyChanged(nameof(AnalyzerErrorMagnitude));
        this.RaisePropertyChanged(nameof(AnalyzerIntervalMs));
        this.RaisePropertyChanged(nameof(AnalyzerRateHz));
        this.RaisePropertyChanged(nameof(AnalyzerSpeed));
        this.RaisePropertyChanged(nameof(AnalyzerSpeedDisplay));
    }

    /// <summary>
    /// Dispatches slider edits by tag. An unknown tag throws before transforms refresh. Kelvin and
    /// TintDuv edits recompute gains only when updating is false, which is what the Updating guards
    /// in the constructor and ResetToDefaults rely on.
    /// </summary>
    public void ValueChanged(float value, string tag, bool updating)
    {
        switch (tag)
        {
            // Gain edits refresh the readout string, because it reads the settings and has no
            // change notification of its own.
            case "GainR":
                _videoWhiteBalanceFilterSettings.GainR = value;
                _videoWhiteBalanceFilterSettings.GainR = value;
                this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
                break;
            case "GainG":
                _videoWhiteBalanceFilterSettings.GainG = value;
                _videoWhiteBalanceFilterSettings.GainG = value;
                this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
                break;
            case "GainB":
                _videoWhiteBalanceFilterSettings.GainB = value;
                _videoWhiteBalanceFilterSettings.GainB = value;
                this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
                break;
            case "Kelvin":
                _videoWhiteBalanceFilterSettings.Kelvin = value;
                _videoWhiteBalanceFilterSettings.Kelvin = value;
                if (!updating)
                    UpdateGainsFromKelvinTint();
                break;
            case "TintDuv":
                _videoWhiteBalanceFilterSettings.TintDuv = value;
                _videoWhiteBalanceFilterSettings.TintDuv = value;
                if (!updating)
                    UpdateGainsFromKelvinTint();
                break;
            case "Shoulder":
                _videoWhiteBalanceFilterSettings.Shoulder = value;
                break;
            case "Strength":
                _videoWhiteBalanceFilterSettings.Strength = value;
                _videoWhiteBalanceFilterSettings.Strength = value;
                break;
            // Every float entry in this class uses one of the tags above, so reaching this case
            // means a tag has been mistyped.
            default:
                throw new ArgumentOutOfRangeException(nameof(tag));
        }

        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// Unknown tags throw here as well, before any transform refresh.
    /// </summary>
    public void ValueChanged(int value, string tag, bool updating)
    {
        switch (tag)
        {
            case "MinkowskiP":
                _videoWhiteBalanceFilterSettings.MinkowskiP = value;
                _videoWhiteBalanceFilterSettings.MinkowskiP = value;
                break;
            case "AutoSamplingIntervalMs":
                _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs = value;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(tag));
        }

        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// Unlike the other overloads, an unknown tag is ignored here, but transforms are still
    /// refreshed.
    /// </summary>
    public void ValueChanged(double value, string tag, bool updating)
    {
        if (tag == "WhitePatchPercent")
        {
            _videoWhiteBalanceFilterSettings.WhitePatchPercent = value;
            _videoWhiteBalanceFilterSettings.WhitePatchPercent = value;
        }

        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// The tag is the chosen enum value, and it is written straight into the settings. All three
    /// WhiteBalanceMode selectors route here, so picking an auto algorithm or manual mode also
    /// changes the active mode. The flags are re-derived, with at most one set.
    /// </summary>
    public void ValueChanged(string value, WhiteBalanceMode tag, bool updating)
    {
        _videoWhiteBalanceFilterSettings.Mode = tag;
        bool isAutoNow = IsAutoModeEnum(tag);
        bool isManualNow = tag == WhiteBalanceMode.ManualGains;
        bool isKelvinTintNow = tag == WhiteBalanceMode.ManualKelvinTint;

        bool changed = false;
        if (isAutoNow != _isAutoMode)
        {
            _isAutoMode = isAutoNow;
            changed = true;
        }

        if (isManualNow != _isManualGainsMode)
        {
            _isManualGainsMode = isManualNow;
            changed = true;
        }

        if (isKelvinTintNow != _isManualKelvinMode)
        {
            _isManualKelvinMode = isKelvinTintNow;
            changed = true;
        }

        // Flag notifications are raised only when a flag actually changed. The visibility
        // properties below are raised on every call, because ShowMinkowskiP and
        // ShowWhitePatchPercent depend on the auto-algorithm selection even when the flags stay
        // the same.
        if (changed)
        {
            this.RaisePropertyChanged(nameof(IsAutoMode));
            this.RaisePropertyChanged(nameof(IsManualGainsMode));
            this.RaisePropertyChanged(nameof(IsManualKelvinMode));
            this.RaisePropertyChanged(nameof(ShowAutoSection));
            this.RaisePropertyChanged(nameof(ShowManualGainsSection));
        }

        // Update gains display when entering Kelvin/Tint mode
        if (tag == WhiteBalanceMode.ManualKelvinTint)
            UpdateGainsFromKelvinTint();

        this.RaisePropertyChanged(nameof(ShowMinkowskiP));
        this.RaisePropertyChanged(nameof(ShowWhitePatchPercent));
        this.RaisePropertyChanged(nameof(IsKelvinTintMode));
        this.RaisePropertyChanged(nameof(ShowMeasureButton));
        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// Writes the field instead of using the IsContinuousUpdate setter, so the settings and
    /// transforms are updated exactly once here.
    /// </summary>
    public void ValueChanged(string value, WhiteBalanceAutoSamplingMode tag, bool updating)
    {
        _videoWhiteBalanceFilterSettings.AutoSamplingMode = tag;
        _isContinuousUpdate = tag == WhiteBalanceAutoSamplingMode.Continuous;
        this.RaisePropertyChanged(nameof(IsContinuousUpdate));
        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// The preset is only stored. ShowAnalyzerState is not re-raised here.
    /// </summary>
    public void ValueChanged(string value, WhiteBalanceAdaptivePreset tag, bool updating)
    {
        _videoWhiteBalanceFilterSettings.AdaptivePreset = tag;
        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// A custom preset keeps the current temperature. A standard one copies its temperature and,
    /// unless updating is set, recomputes gains so the manual gains follow the preset.
    /// </summary>
    public void ValueChanged(string value, KelvinPreset tag, bool updating)
    {
        _selectedKelvinPreset = tag;
        if (!tag.IsCustom)
        {
            Kelvin.Value = tag.Kelvin;
            _videoWhiteBalanceFilterSettings.Kelvin = tag.Kelvin;

            if (!updating)
                UpdateGainsFromKelvinTint();
        }

        this.RaisePropertyChanged(nameof(IsCustomKelvin));
        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// Applies the active toggle to the settings Mode, checking auto first, then manual gains, then
    /// Kelvin/Tint. With all flags false, only transforms refresh. Enum.Parse throws if the auto
    /// selector ever holds a string that is not a WhiteBalanceMode name.
    /// </summary>
    private void UpdateModeFromToggle()
    {
        if (_isAutoMode)
        {
            var autoMode = Enum.Parse<WhiteBalanceMode>(_autoAlgorithm.Value);
            _videoWhiteBalanceFilterSettings.Mode = autoMode;
        }
        else if (_isManualGainsMode)
        {
            _videoWhiteBalanceFilterSettings.Mode = WhiteBalanceMode.ManualGains;
        }
        else if (_isManualKelvinMode)
        {
            _videoWhiteBalanceFilterSettings.Mode = WhiteBalanceMode.ManualKelvinTint;
            UpdateGainsFromKelvinTint();
        }

        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// The three auto algorithms. Every other mode value counts as manual for the flag logic.
    /// </summary>
    private bool IsAutoModeEnum(WhiteBalanceMode mode)
    {
        return mode == WhiteBalanceMode.GrayWorld ||
               mode == WhiteBalanceMode.ShadesOfGray ||
               mode == WhiteBalanceMode.WhitePatchPercentile;
    }

    /// <summary>
    /// Converts the stored temperature and tint into raw RGB gains. It writes them both to the
    /// settings and to the sliders, so Kelvin/Tint mode and the manual gains stay consistent.
    /// </summary>
    private void UpdateGainsFromKelvinTint()
    {
        var (gainR, gainG, gainB) = KelvinToGainsConverter.ConvertKelvinToRawGains(
            _videoWhiteBalanceFilterSettings.Kelvin,
            _videoWhiteBalanceFilterSettings.TintDuv);

        _videoWhiteBalanceFilterSettings.GainR = gainR;
        _videoWhiteBalanceFilterSettings.GainG = gainG;
        _videoWhiteBalanceFilterSettings.GainB = gainB;

        GainR.Value = gainR;
        GainG.Value = gainG;
        GainB.Value = gainB;
        this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
    }

    /// <summary>
    /// Runs the selected auto algorithm in continuous mode at a 250 ms interval for 5 seconds,
    /// which is about 5000 / 250 = 20 sampling periods. It then restores the user's interval,
    /// captures the gains the algorithm produced and switches to the manual selector's mode with
    /// those gains fixed.
    /// </summary>
    private async Task MeasureAndCorrectAsync()
    {
        IsMeasuring = true;
        this.RaisePropertyChanged(nameof(MeasureButtonText));

        try
        {
            // Save original interval before changing it
            var originalInterval = _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs;

            // Switch to auto mode using the currently selected auto algorithm
            var autoMode = Enum.Parse<WhiteBalanceMode>(_autoAlgorithm.Value);
            // These three writes must come before the refresh below, so the processing chain
            // starts fast continuous sampling with the chosen algorithm.
            _videoWhiteBalanceFilterSettings.Mode = autoMode;
            _videoWhiteBalanceFilterSettings.AutoSamplingMode = WhiteBalanceAutoSamplingMode.Continuous;
            _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs = 250;
            _videoSource.UpdateProcessingTransforms();

            // Wait 5 seconds for several measurements
            await Task.Delay(5000);

            // Restore original interval
            _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs = originalInterval;
            // The interval is restored before the gains are read, while sampling is still
            // Continuous. The gains captured next are the latest the algorithm wrote.
            _videoSource.UpdateProcessingTransforms();

            // Freeze the latest gains
            var finalGainR = _videoWhiteBalanceFilterSettings.GainR;
            var finalGainG = _videoWhiteBalanceFilterSettings.GainG;
            var finalGainB = _videoWhiteBalanceFilterSettings.GainB;

            // Switch to the selected manual mode
            var manualMode = Enum.Parse<WhiteBalanceMode>(_manualMode.Value);
            // Sampling is set to Manual so the auto algorithm stops overwriting the captured
            // gains. The field is updated without a change notification.
            _videoWhiteBalanceFilterSettings.Mode = manualMode;
            _videoWhiteBalanceFilterSettings.AutoSamplingMode = WhiteBalanceAutoSamplingMode.Manual;
            _isContinuousUpdate = false;
            _videoWhiteBalanceFilterSettings.GainR = finalGainR;
            _videoWhiteBalanceFilterSettings.GainG = finalGainG;
            _videoWhiteBalanceFilterSettings.GainB = finalGainB;
            GainR.Value = finalGainR;
            GainG.Value = finalGainG;
            GainB.Value = finalGainB;

            // If the UI was not already in manual-gains mode, the flags are moved there so the
            // sliders showing the captured gains become visible.
            if (!_isManualGainsMode)
            {
                _isAutoMode = false;
                _isManualGainsMode = true;
                _isManualKelvinMode = false;
                this.RaisePropertyChanged(nameof(IsAutoMode));
                this.RaisePropertyChanged(nameof(IsManualGainsMode));
                this.RaisePropertyChanged(nameof(IsManualKelvinMode));
                this.RaisePropertyChanged(nameof(ShowAutoSection));
                this.RaisePropertyChanged(nameof(ShowManualGainsSection));
            }

            this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
            _videoSource.UpdateProcessingTransforms();
        }
        finally
        {
            // Runs even if a step above throws, so the button text resets and the command becomes
            // usable again.
            IsMeasuring = false;
            this.RaisePropertyChanged(nameof(MeasureButtonText));
        }
    }

    /// <summary>
    /// Restores default settings while keeping the current Enable state, so a reset does not switch
    /// the filter on or off. Child entries that are recreated, rather than updated, get new
    /// instances, so each is re-announced at the end for bindings to rebind.
    /// </summary>
    private void ResetToDefaults()
    {
        // Reset to default values (in memory only)
        _videoWhiteBalanceFilterSettings.ResetToDefaults();
        // Must follow ResetToDefaults, because that call may change Enabled. The view model's own
        // value is written back over it.
        _videoWhiteBalanceFilterSettings.Enabled = Enable;
        _videoSource.UpdateProcessingTransforms();

        // Recreate child ViewModels to reflect new default values
        _mode = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this, _videoWhiteBalanceFilterSettings.Mode);
        // The auto algorithm is seeded from the default Mode when that mode is an auto one, and
        // otherwise falls back to ShadesOfGray, as in the constructor.
        _autoAlgorithm = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this,
            IsAutoModeEnum(_videoWhiteBalanceFilterSettings.Mode)
                ? _videoWhiteBalanceFilterSettings.Mode
                : WhiteBalanceMode.ShadesOfGray);
        // The manual choice always returns to ManualGains, whatever the default Mode is.
        _manualMode = new SettingsEntryEnumerationVM<WhiteBalanceMode>(this, WhiteBalanceMode.ManualGains);

        _autoSamplingMode =
            new SettingsEntryEnumerationVM<WhiteBalanceAutoSamplingMode>(this, _videoWhiteBalanceFilterSettings.AutoSamplingMode);
        _adaptivePreset =
            new SettingsEntryEnumerationVM<WhiteBalanceAdaptivePreset>(this, _videoWhiteBalanceFilterSettings.AdaptivePreset);

        // Update Kelvin preset based on default Kelvin
        _selectedKelvinPreset = KelvinPreset.StandardPresets
            .FirstOrDefault(p => Math.Abs(p.Kelvin - _videoWhiteBalanceFilterSettings.Kelvin) < 50);

        // FirstOrDefault yields null when no preset lies within 50 K. IsCustomKelvin's null check
        // then reports false.
        _kelvinPresetSelector = new SettingsEntryEnumerationVM<KelvinPreset>(this, _selectedKelvinPreset);

        // Sync sliders with new values
        GainR.Value = _videoWhiteBalanceFilterSettings.GainR;
        GainG.Value = _videoWhiteBalanceFilterSettings.GainG;
        GainB.Value = _videoWhiteBalanceFilterSettings.GainB;
        // The Updating guards keep the Kelvin and tint resets from recomputing gains and
        // overwriting the default gains set just above.
        Kelvin.Updating = true;
        Kelvin.Value = _videoWhiteBalanceFilterSettings.Kelvin;
        Kelvin.Updating = false;
        TintDuv.Updating = true;
        TintDuv.Value = _videoWhiteBalanceFilterSettings.TintDuv;
        TintDuv.Updating = false;
        Shoulder.Value = _videoWhiteBalanceFilterSettings.Shoulder;
        Strength.Value = _videoWhiteBalanceFilterSettings.Strength;
        MinkowskiP.Value = _videoWhiteBalanceFilterSettings.MinkowskiP;
        WhitePatchPercent.Value = _videoWhiteBalanceFilterSettings.WhitePatchPercent;
        AutoSamplingIntervalMs.Value = _videoWhiteBalanceFilterSettings.AutoSamplingIntervalMs;

        // Update mode flags
        _isAutoMode = IsAutoModeEnum(_videoWhiteBalanceFilterSettings.Mode);
        _isManualGainsMode = _videoWhiteBalanceFilterSettings.Mode == WhiteBalanceMode.ManualGains;
        _isManualKelvinMode = _videoWhiteBalanceFilterSettings.Mode == WhiteBalanceMode.ManualKelvinTint;
        _isContinuousUpdate = _videoWhiteBalanceFilterSettings.AutoSamplingMode == WhiteBalanceAutoSamplingMode.Continuous;

        // Update display booleans
        UseBradford = _videoWhiteBalanceFilterSettings.UseBradford;
        LinearizeSRgb = _videoWhiteBalanceFilterSettings.LinearizeSRgb;

        // Notify all property changes
        this.RaisePropertyChanged(nameof(Mode));
        this.RaisePropertyChanged(nameof(AutoAlgorithm));
        this.RaisePropertyChanged(nameof(ManualMode));
        this.RaisePropertyChanged(nameof(AdaptivePreset));
        this.RaisePropertyChanged(nameof(KelvinPresetSelector));
        this.RaisePropertyChanged(nameof(IsAutoMode));
        this.RaisePropertyChanged(nameof(IsManualGainsMode));
        this.RaisePropertyChanged(nameof(IsManualKelvinMode));
        this.RaisePropertyChanged(nameof(IsContinuousUpdate));
        this.RaisePropertyChanged(nameof(ShowAutoSection));
        this.RaisePropertyChanged(nameof(ShowManualGainsSection));
        this.RaisePropertyChanged(nameof(IsKelvinTintMode));
        this.RaisePropertyChanged(nameof(ShowMinkowskiP));
        this.RaisePropertyChanged(nameof(ShowWhitePatchPercent));
        this.RaisePropertyChanged(nameof(IsCustomKelvin));
        this.RaisePropertyChanged(nameof(CurrentGainsDisplay));
    }

    /// <summary>
    /// Releases the pixel-format subscription; there is nothing to release when no device was
    /// supplied.
    /// </summary>
    public void Dispose()
    {
        _isRawModeSub?.Dispose();
    }
}
