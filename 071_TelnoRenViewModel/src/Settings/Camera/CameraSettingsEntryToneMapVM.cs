/*
 * Binds the tone-map filter settings held on a video source to a settings panel made of an enable
 * switch, mode and preset pickers, and seven float sliders. Each slider is created with this
 * object as its handler and its own property name as tag, and ValueChanged maps that tag to one
 * settings field. Each applied edit writes the matching field of the source's
 * ToneMapFilterSettings and then calls UpdateProcessingTransforms. Choosing a non-Custom preset
 * rewrites mode and slider values from that preset. Any later manual change to mode or a slider
 * drops the preset back to Custom. Three sliders show stored fractions as percentages and are
 * scaled by 100 in each direction.
 */
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.Effects;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryToneMapVM : ReactiveObject, ICameraSettingsEntryToneMapVM, IHandleValueChangedHandler<float, string>
{
    /// <summary>
    /// Built on first read of ResetToDefaultsCommand, not in the constructor.
    /// </summary>
    private ICommand? _resetToDefaultsCommand;
    private readonly VideoSource _videoSource;
    /// <summary>
    /// These three fields mirror the enabled flag, mode and preset of the source's settings. The
    /// constructor seeds them directly, so no setter side effects (settings writes, transform
    /// updates, preset reset) run during construction.
    /// </summary>
    private bool _enable;
    private VideoToneMapFilter.ToneMapMode _mode;
    private VideoToneMapFilter.ToneMapPreset _preset;
    public CameraSettingsEntryToneMapVM(VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);
        _videoSource = videoSource;
        _enable = videoSource.SettingsCommon.ToneMapFilterSettings.Enabled;
        _mode = videoSource.SettingsCommon.ToneMapFilterSettings.Mode;
        _preset = videoSource.SettingsCommon.ToneMapFilterSettings.Preset;

        Exposure = new SettingsEntryFloatVM<string>(this, nameof(Exposure))
        {
            Min = 0.1f,
            Max = 10.0f,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.Exposure,
            FormatString = "0.00",
            Increment = 0.1f
        };
        WhitePoint = new SettingsEntryFloatVM<string>(this, nameof(WhitePoint))
        {
            Min = 1.0f,
            Max = 20.0f,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.WhitePoint,
            FormatString = "0.0",
            Increment = 0.5f
        };
        // Stored as a fraction but shown as a percentage, so a stored 0.35 appears as 35. The
        // percent sign in the format string is quoted so it prints literally instead of acting as
        // the percent specifier, which would multiply by 100 again.
        HighlightDesatStrength = new SettingsEntryFloatVM<string>(this, nameof(HighlightDesatStrength))
        {
            Min = 0,
            Max = 100,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.HighlightDesatStrength * 100.0f,
            FormatString = "0'%'",
            Increment = 5
        };
        HighlightCompress = new SettingsEntryFloatVM<string>(this, nameof(HighlightCompress))
        {
            Min = 0,
            Max = 100,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.HighlightCompress * 100.0f,
            FormatString = "0'%'",
            Increment = 5
        };
        ShadowBoost = new SettingsEntryFloatVM<string>(this, nameof(ShadowBoost))
        {
            Min = 0,
            Max = 100,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.ShadowBoost * 100.0f,
            FormatString = "0'%'",
            Increment = 5
        };
        GlobalContrast = new SettingsEntryFloatVM<string>(this, nameof(GlobalContrast))
        {
            Min = 0.5f,
            Max = 2.0f,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.GlobalContrast,
            FormatString = "0.00",
            Increment = 0.05f
        };
        GlobalPivot = new SettingsEntryFloatVM<string>(this, nameof(GlobalPivot))
        {
            Min = 0.0f,
            Max = 1.0f,
            Value = videoSource.SettingsCommon.ToneMapFilterSettings.GlobalPivot,
            FormatString = "0.00",
            Increment = 0.05f
        };
    }

    public VideoToneMapFilter.ToneMapPreset Preset
    {
        get => _preset;
        // Nothing returns early after RaiseAndSetIfChanged, so picking the preset that is already
        // selected applies it again.
        set
        {
            this.RaiseAndSetIfChanged(ref _preset, value);
            // The preset is stored before ApplyPreset runs; ApplyPreset then goes through the Mode
            // setter, which sets the preset back to Custom, so it is stored again afterwards.
            _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = value;

            // Custom carries no values of its own, so selecting it only records the choice. Mode
            // and sliders stay as they are, and no transform update is made.
            if (value != VideoToneMapFilter.ToneMapPreset.Custom)
            {
                ApplyPreset(value);
                // The field is set directly and the notification raised by hand, so the view,
                // which last saw Custom from the Mode setter, now sees the chosen preset.
                _preset = value;
                _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = value;
                this.RaisePropertyChanged(nameof(Preset));
            }
        }
    }

    public VideoToneMapFilter.ToneMapMode Mode
    {
        get => _mode;
        set
        {
            // The settings write and the transform update run even when the value is unchanged,
            // because nothing returns early here. ResetToDefaults and ApplyPreset both go through
            // this path.
            this.RaiseAndSetIfChanged(ref _mode, value);
            _videoSource.SettingsCommon.ToneMapFilterSettings.Mode = value;
            _videoSource.UpdateProcessingTransforms();

            // Mode changed manually - revert to Custom preset
            if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
            {
                // Sets the field directly instead of using the Preset setter, then raises the
                // notification by hand.
                _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                this.RaisePropertyChanged(nameof(Preset));
            }
        }
    }
    /// <summary>
    /// Each slider's tag is its property name through nameof, which is also what ValueChanged
    /// switches on, so a rename keeps both sides in step.
    /// </summary>
    public SettingsEntryFloatVM<string> Exposure { get; }
    public SettingsEntryFloatVM<string> WhitePoint { get; }
    public SettingsEntryFloatVM<string> HighlightDesatStrength { get; }
    public SettingsEntryFloatVM<string> HighlightCompress { get; }
    public SettingsEntryFloatVM<string> ShadowBoost { get; }
    public SettingsEntryFloatVM<string> GlobalContrast { get; }
    public SettingsEntryFloatVM<string> GlobalPivot { get; }
    public bool Enable
    {
        get => _enable;
        set
        {
            // Like Mode, this writes and updates transforms on every set. Toggling never touches
            // the preset.
            this.RaiseAndSetIfChanged(ref _enable, value);
            _videoSource.SettingsCommon.ToneMapFilterSettings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    /// <summary>
    /// Receives slider edits; tag selects the settings field, and value arrives in slider scale.
    /// </summary>
    public void ValueChanged(float value, string tag, bool updating)
    {
        // A call flagged as updating changes nothing: no settings write, no transform update and
        // no drop to Custom.
        if (updating)
        {
            return;
        }

        // Each case writes one field, updates transforms, then drops a non-Custom preset to Custom
        // in both the field and the settings. A tag matching no case is ignored.
        switch (tag)
        {
            case nameof(Exposure):
                _videoSource.SettingsCommon.ToneMapFilterSettings.Exposure = value;
                _videoSource.UpdateProcessingTransforms();

                // Manual exposure change - revert to Custom preset
                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            case nameof(WhitePoint):
                _videoSource.SettingsCommon.ToneMapFilterSettings.WhitePoint = value;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            // Percentage sliders are divided back into fractions, so 35 from the slider is stored
            // as 0.35.
            case nameof(HighlightDesatStrength):
                _videoSource.SettingsCommon.ToneMapFilterSettings.HighlightDesatStrength = value / 100.0f;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            case nameof(HighlightCompress):
                _videoSource.SettingsCommon.ToneMapFilterSettings.HighlightCompress = value / 100.0f;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            case nameof(ShadowBoost):
                _videoSource.SettingsCommon.ToneMapFilterSettings.ShadowBoost = value / 100.0f;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            // Contrast and pivot are stored as shown, with no scaling.
            case nameof(GlobalContrast):
                _videoSource.SettingsCommon.ToneMapFilterSettings.GlobalContrast = value;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
            case nameof(GlobalPivot):
                _videoSource.SettingsCommon.ToneMapFilterSettings.GlobalPivot = value;
                _videoSource.UpdateProcessingTransforms();

                if (_preset != VideoToneMapFilter.ToneMapPreset.Custom)
                {
                    _preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    _videoSource.SettingsCommon.ToneMapFilterSettings.Preset = VideoToneMapFilter.ToneMapPreset.Custom;
                    this.RaisePropertyChanged(nameof(Preset));
                }
                break;
        }
    }

    /// <summary>
    /// Copies a preset's values into the mode and the sliders, in slider scale. K has no slider and
    /// is written straight to the settings.
    /// </summary>
    private void ApplyPreset(VideoToneMapFilter.ToneMapPreset preset)
    {
        var filter = preset.ToFilter();
        // Goes through the Mode setter, which stores the mode, updates transforms and, since the
        // preset is non-Custom at this point, sets it to Custom. The Preset setter restores it
        // afterwards.
        Mode = filter.Mode;
        Exposure.Value = filter.Exposure;
        WhitePoint.Value = filter.WhitePoint;
        // Fractions from the filter become percentages for the slider; for example, 0.2 becomes
        // 20.
        HighlightDesatStrength.Value = filter.HighlightDesatStrength * 100.0f;
        HighlightCompress.Value = filter.HighlightCompress * 100.0f;
        ShadowBoost.Value = filter.ShadowBoost * 100.0f;
        GlobalContrast.Value = filter.GlobalContrast;
        GlobalPivot.Value = filter.GlobalPivot;

        // K is set only here, after the slider values, and is followed by one more transform
        // update.
        _videoSource.SettingsCommon.ToneMapFilterSettings.K = filter.K;
        _videoSource.UpdateProcessingTransforms();
    }

    /// <summary>
    /// Resets all settings to defaults by replacing the ToneMapFilterSettings on VideoSource.
    /// </summary>
    private void ResetToDefaults()
    {
        // Replaces the whole settings object so each tone-map field takes its default. Only
        // Enabled is carried over, so a reset does not switch the filter on or off.
        _videoSource.SettingsCommon.ToneMapFilterSettings = new VideoToneMapFilterSettings()
        {
            Enabled = this.Enable,
        };
        _videoSource.UpdateProcessingTransforms();
        // Resyncs the panel from the new object's values. Mode goes through its setter, so if the
        // preset field was not Custom it becomes Custom here, in both the field and the new
        // settings object.
        Mode = _videoSource.SettingsCommon.ToneMapFilterSettings.Mode;
        Exposure.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.Exposure;
        WhitePoint.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.WhitePoint;
        // Percentage sliders get the new fractions times 100, as in the constructor.
        HighlightDesatStrength.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.HighlightDesatStrength * 100.0f;
        HighlightCompress.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.HighlightCompress * 100.0f;
        ShadowBoost.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.ShadowBoost * 100.0f;
        GlobalContrast.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.GlobalContrast;
        GlobalPivot.Value = _videoSource.SettingsCommon.ToneMapFilterSettings.GlobalPivot;
    }
}
