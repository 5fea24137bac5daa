/*
 * Keeps four tone-mapping sliders, an enable switch and a preset choice in step with a video
 * source's ToneMapFilterSettings (brightness as an exposure multiplier) and
 * LocalToneMapFilterSettings (shadow, highlight, contrast, algorithm). The constructor loads each
 * slider from those settings, converting units through ToneMapSimpleController. Afterwards each
 * slider reports edits to ValueChanged, keyed by its property name. ValueChanged writes the
 * matching setting and calls UpdateProcessingTransforms. Preset application and reset set all four
 * sliders while _isApplyingPreset is true, so those writes do not flip the selection to Custom.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Simple Tone Mapping settings view model.
/// Provides Brightness, Shadow, Highlight, and Local Contrast controls.
/// </summary>
public sealed class CameraSettingsEntryToneMapSimpleVM :
    ReactiveObject,
    ICameraSettingsEntryToneMapSimpleVM,
    IHandleValueChangedHandler<float, string>
{
    private readonly VideoSource _videoSource;
    private ICommand? _resetToDefaultsCommand;
    private bool _enable;
    /// <summary>
    /// Becomes true when Enable changes to false and false when it changes to true or on reset;
    /// while true, slider edits never switch the local filter back on by themselves.
    /// </summary>
    private bool _userExplicitlyDisabled;
    /// <summary>
    /// True only inside the try blocks of ApplyPreset and ResetToDefaults, where it turns
    /// MarkAsCustom into a no-op.
    /// </summary>
    private bool _isApplyingPreset;
    /// <summary>
    /// Set as the constructor's last step; ValueChanged returns early until then, so the initial
    /// Value assignments below cannot write back into the video settings.
    /// </summary>
    private readonly bool _constructionComplete;

    /// <summary>
    /// Starts as IndoorStudio regardless of the values loaded from the video source.
    /// </summary>
    private ToneMapSimplePreset _selectedPreset = ToneMapSimplePreset.IndoorStudio;

    /// <summary>
    /// Brightness is clamped into the slider range but the stored exposure is left alone. With the
    /// default max of 2.0, an exposure worth 3 EV shows as 2.0 until the user moves the slider. The
    /// three percent sliders are not clamped here.
    /// </summary>
    public CameraSettingsEntryToneMapSimpleVM(
        VideoSource videoSource,
        float maxBrightnessEv = 2.0f)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;

        // Initialize from the dedicated LocalToneMapFilterSettings
        _enable = videoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled;

        // Read current brightness from the semantic ToneMapFilterSettings.Exposure
        var brightnessEv = ToneMapSimpleController.MultiplierToEvStops(
            videoSource.SettingsCommon.ToneMapFilterSettings.Exposure);

        // Brightness: -2.0 EV up to maxBrightnessEv
        Brightness = new SettingsEntryFloatVM<string>(this, nameof(Brightness))
        {
            Min = -2.0f,
            Max = maxBrightnessEv,
            Value = System.Math.Clamp(brightnessEv, -2.0f, maxBrightnessEv),
            FormatString = "+0.0;-0.0;0.0",
            Increment = 0.1f
        };

        // ShadowLift: 0 - 100%
        ShadowLift = new SettingsEntryFloatVM<string>(this, nameof(ShadowLift))
        {
            Min = 0f,
            Max = 100f,
            Value = ToneMapSimpleController.NormalizedToPercent(
                videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost),
            FormatString = "0'%'",
            Increment = 5f
        };

        // HighlightRecovery: 0 - 100%
        HighlightRecovery = new SettingsEntryFloatVM<string>(this, nameof(HighlightRecovery))
        {
            Min = 0f,
            Max = 100f,
            Value = ToneMapSimpleController.HighlightCompressToPercent(
                videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress),
            FormatString = "0'%'",
            Increment = 5f
        };

        // LocalContrast: 0 - 100%
        LocalContrast = new SettingsEntryFloatVM<string>(this, nameof(LocalContrast))
        {
            Min = 0f,
            Max = 100f,
            Value = ToneMapSimpleController.NormalizedToPercent(
                videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength),
            FormatString = "0'%'",
            Increment = 5f
        };

        _constructionComplete = true;
    }

    #region Properties

    public bool Enable
    {
        get => _enable;
        set
        {
            Log.VM.Info($"ToneMapSimpleVM.Enable setter called: {_enable} -> {value}");
            var oldValue = _enable;
            // The old value is captured first because RaiseAndSetIfChanged overwrites the field;
            // the comparison then decides whether any settings are touched.
            this.RaiseAndSetIfChanged(ref _enable, value);
            if (!Equals(oldValue, _enable))
            {
                // Only a change counts, so this also clears the flag when
                // EnsureLocalToneMapEnabled switches Enable on.
                _userExplicitlyDisabled = !value;

                // Update the dedicated LocalToneMapFilter settings
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled = value;

                // Brightness lives in the separate global filter, so it is tied to this switch by
                // hand. When enabling, a brightness of 0.05 EV turns the global filter back on,
                // while 0.0 leaves its Enabled flag as it is.
                if (!value)
                {
                    // When disabling, also disable brightness adjustment
                    // (to avoid orphaned exposure multiplier)
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Enabled = false;
                }
                else if (System.Math.Abs(Brightness.Value) > 0.01f)
                {
                    // Re-enable brightness if it was non-zero
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Enabled = true;
                }

                Log.VM.Info($"ToneMapSimpleVM.Enable: LocalToneMapFilterSettings.Enabled = {value}, ToneMapFilterSettings.Enabled = {_videoSource.SettingsCommon.ToneMapFilterSettings.Enabled}, calling UpdateProcessingTransforms");
                // One transform update after both Enabled flags are written, so the pipeline sees
                // them together.
                _videoSource.UpdateProcessingTransforms();
            }
            else
            {
                Log.VM.Info($"ToneMapSimpleVM.Enable: SetValue returned false (value unchanged)");
            }
        }
    }

    public SettingsEntryFloatVM Brightness { get; }

    public SettingsEntryFloatVM ShadowLift { get; }

    public SettingsEntryFloatVM HighlightRecovery { get; }

    public SettingsEntryFloatVM LocalContrast { get; }

    public ToneMapSimplePreset SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            var oldValue = _selectedPreset;
            this.RaiseAndSetIfChanged(ref _selectedPreset, value);
            // Selecting Custom only records the choice and keeps the current slider values.
            if (!Equals(oldValue, _selectedPreset))
            {
                // Apply the preset values
                if (value != ToneMapSimplePreset.Custom)
                {
                    ApplyPreset(value);
                }
            }
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Built on first access and cached in the field for later reads.
    /// </summary>
    public ICommand ResetToDefaultsCommand
        => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    #endregion

    #region IHandleValueChangedHandler

    public void ValueChanged(float value, string tag, bool updating)
    {
        // Edits made while the entry reports updating, and any that arrive during construction,
        // are ignored.
        if (updating || !_constructionComplete) return;

        switch (tag)
        {
            case nameof(Brightness):
                // Exposure is written even when the global filter ends up disabled. With Enable
                // on, -0.05 EV enables the filter, while 0.0 or anything within 0.01 of it
                // disables it.
                _videoSource.SettingsCommon.ToneMapFilterSettings.Exposure =
                    ToneMapSimpleController.EvStopsToMultiplier(value);
                // Enable/disable only this global setting based on brightness value
                _videoSource.SettingsCommon.ToneMapFilterSettings.Enabled =
                    _enable && System.Math.Abs(value) > 0.01f;
                _videoSource.UpdateProcessingTransforms();
                MarkAsCustom();
                break;

            case nameof(ShadowLift):
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost =
                    ToneMapSimpleController.PercentToNormalized(value);
                _videoSource.UpdateProcessingTransforms();
                MarkAsCustom();
                // Runs after the transform update. If it turns Enable on, the Enable setter issues
                // its own update.
                EnsureLocalToneMapEnabled();
                break;

            case nameof(HighlightRecovery):
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress =
                    ToneMapSimpleController.PercentToHighlightCompress(value);
                _videoSource.UpdateProcessingTransforms();
                MarkAsCustom();
                EnsureLocalToneMapEnabled();
                break;

            case nameof(LocalContrast):
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength =
                    ToneMapSimpleController.PercentToNormalized(value);
                _videoSource.UpdateProcessingTransforms();
                MarkAsCustom();
                // Unlike shadow and highlight, a contrast of 0 never triggers auto-enable.
                if (value > 0)
                    EnsureLocalToneMapEnabled();
                break;
        }
    }

    /// <summary>
    /// Auto-enables LocalToneMapFilter and sets Algorithm to LogDomain
    /// when non-brightness controls (shadow, highlight, contrast) are modified.
    /// </summary>
    private void EnsureLocalToneMapEnabled()
    {
        // Auto-enable happens only when the switch is off, the user did not turn it off, and the
        // controller judges the three percent values worth enabling for.
        if (!_enable && !_userExplicitlyDisabled &&
            ToneMapSimpleController.ShouldAutoEnableLocalToneMap(ShadowLift.Value, HighlightRecovery.Value, LocalContrast.Value))
        {
            // Goes through the property, so the setter writes LocalToneMapFilterSettings.Enabled,
            // clears _userExplicitlyDisabled and updates transforms.
            Enable = true;
            // Upgrade to GuidedBase if currently algorithm 1 or lower
            if (_videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm == VideoLocalToneMapFilter.Mode.Disabled ||
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm == VideoLocalToneMapFilter.Mode.LogBaseGaussian)
            {
                // Any other algorithm the user chose is kept.
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm =
                    VideoLocalToneMapFilter.Mode.GuidedBase;
            }
        }
    }

    #endregion

    #region Preset Management

    private void MarkAsCustom()
    {
        if (!_isApplyingPreset && _selectedPreset != ToneMapSimplePreset.Custom)
        {
            // Writes the field instead of the property, so the SelectedPreset setter, and with it
            // ApplyPreset, does not run; the change is announced by hand below.
            _selectedPreset = ToneMapSimplePreset.Custom;
            this.RaisePropertyChanged(nameof(SelectedPreset));
        }
    }

    private void ApplyPreset(ToneMapSimplePreset preset)
    {
        // Custom has no stored values, so there is nothing to apply.
        if (preset == ToneMapSimplePreset.Custom)
        {
            return;
        }

        // The finally block clears the flag even if a slider assignment throws, so later edits can
        // still mark the preset as Custom.
        _isApplyingPreset = true;
        try
        {
            // Use the platform's native preset values
            var presetValues = ToneMapSimpleController.GetPresetValues(preset);

            // Update UI values through the platform's preset logic
            Brightness.Value = presetValues.exposureEv;
            // Only the slider entries are set here; the settings fields are not written directly,
            // unlike in ResetToDefaults.
            ShadowLift.Value = presetValues.shadowLift;
            HighlightRecovery.Value = presetValues.highlightCompress;
            LocalContrast.Value = presetValues.localContrast;

            // Use GuidedBase (Algorithm=2)
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm = VideoLocalToneMapFilter.Mode.GuidedBase;
        }
        finally
        {
            _isApplyingPreset = false;
        }

        // Force immediate UpdateProcessingTransforms
        _videoSource.UpdateProcessingTransforms();
    }

    #endregion

    /// <summary>
    /// Restores the IndoorStudio values without going through ApplyPreset. It writes the settings
    /// fields itself and leaves Enable and ToneMapFilterSettings.Enabled unchanged.
    /// </summary>
    private void ResetToDefaults()
    {
        _isApplyingPreset = true;
        try
        {
            // Reset to Indoor preset values
            var presetValues = ToneMapSimpleController.GetPresetValues(ToneMapSimplePreset.IndoorStudio);
            Brightness.Value = presetValues.exposureEv;
            ShadowLift.Value = presetValues.shadowLift;
            HighlightRecovery.Value = presetValues.highlightCompress;
            LocalContrast.Value = presetValues.localContrast;
            // Assigned through the field so the SelectedPreset setter does not re-run ApplyPreset.
            _selectedPreset = ToneMapSimplePreset.IndoorStudio;
            this.RaisePropertyChanged(nameof(SelectedPreset));

            // Apply default values to settings
            _videoSource.SettingsCommon.ToneMapFilterSettings.Exposure =
                ToneMapSimpleController.EvStopsToMultiplier(presetValues.exposureEv);
            // Each setting gets the same unit conversion that ValueChanged applies for its slider.
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost =
                ToneMapSimpleController.PercentToNormalized(presetValues.shadowLift);
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress =
                ToneMapSimpleController.PercentToHighlightCompress(presetValues.highlightCompress);
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength =
                ToneMapSimpleController.PercentToNormalized(presetValues.localContrast);
            // Use GuidedBase (Algorithm=2)
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm = VideoLocalToneMapFilter.Mode.GuidedBase;
            // After a reset, later slider edits may switch the local filter on again even if the
            // user had turned it off.
            _userExplicitlyDisabled = false;
        }
        finally
        {
            _isApplyingPreset = false;
        }

        // Force immediate UpdateProcessingTransforms
        _videoSource.UpdateProcessingTransforms();
    }
}
