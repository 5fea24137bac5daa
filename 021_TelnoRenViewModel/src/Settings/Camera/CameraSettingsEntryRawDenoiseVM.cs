/*
 * Binds one camera source's raw green guided-filter denoise settings to editable entry view models
 * and pushes every accepted change back into those settings, then asks the video source to rebuild
 * its processing transforms. Each numeric or boolean entry is built with this object as its
 * handler and a string tag, and the typed ValueChanged overloads route a change by that tag to the
 * matching settings field. A manual edit flips the stored profile to Custom unless
 * _isApplyingProfile is set. That flag is raised around every bulk reload from settings
 * (construction, profile choice, reset, apply), so values written by the code are not mistaken for
 * user edits.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Reactive;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Implements four handler interfaces so that int, bool and float entries (tagged by string) and
/// the profile enumeration (tagged by DenoiseProfile) all report back to this one object.
/// </summary>
public sealed class CameraSettingsEntryRawDenoiseVM
: ReactiveObject,
ICameraSettingsEntryRawDenoiseVM,
IDisposable,
IHandleValueChangedHandler<int, string>,
IHandleValueChangedHandler<bool, string>,
IHandleValueChangedHandler<float, string>,
IHandleValueChangedHandler<string, DenoiseProfile>
{
    // Commands
    private ICommand? _resetToDefaultsCommand;
    private ICommand? _applyProfileCommand;

    // Backing
    private readonly VideoSource _videoSource;
    private readonly VideoRawDenoiseGreenGuidedFilterSettings _settings;
    /// <summary>
    /// Replaced with a new instance whenever the profile must be shown afresh, rather than mutated,
    /// so Profile change notifications must follow each replacement.
    /// </summary>
    private SettingsEntryEnumerationVM<DenoiseProfile> _profile;
    /// <summary>
    /// Guard read only by MarkAsCustomIfNeeded; true means values are being loaded from settings,
    /// not edited by the user.
    /// </summary>
    private bool _isApplyingProfile;
    private bool _enable;

    public CameraSettingsEntryRawDenoiseVM(
        VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        _videoSource = videoSource;
        _settings = videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings;
        // Raised before any entry is created so that any callbacks fired while initial values are
        // assigned cannot switch the profile to Custom.
        _isApplyingProfile = true;

        // Goes through the setter, so construction also writes Enabled back and triggers one
        // transform update.
        Enable = _settings.Enabled;

        // Min and Max bound the entry; the tag string must match a case in the int ValueChanged
        // switch or that handler throws.
        Radius = new SettingsEntryIntVM<string>(this, "Radius")
        {
            Min = 1,
            Max = 4,
            Value = _settings.Radius,
        };

        UseSigmaMap = new SettingsEntryBoolVM<string>(this, "UseSigmaMap")
        {
            Value = _settings.UseSigmaMap,
        };

        UseLumaGating = new SettingsEntryBoolVM<string>(this, "UseLumaGating")
        {
            Value = _settings.UseLumaGating,
        };

        NoiseSigma = new SettingsEntryFloatVM<string>(this, "NoiseSigma")
        {
            Min = 0.002f,
            Max = 0.06f,
            Value = _settings.NoiseSigma,
        };

        EpsK = new SettingsEntryFloatVM<string>(this, "EpsK")
        {
            Min = 1.0f,
            Max = 2.2f,
            Value = _settings.EpsK,
        };

        EdgeThreshold = new SettingsEntryFloatVM<string>(this, "EdgeThreshold")
        {
            Min = 0.2f,
            Max = 0.4f,
            Value = _settings.EdgeThreshold,
        };

        GreenWeight = new SettingsEntryFloatVM<string>(this, "GreenWeight")
        {
            Min = 0.5f,
            Max = 2.0f,
            Value = _settings.GreenWeight,
        };

        GreenDenoise = new SettingsEntryFloatVM<string>(this, "GreenDenoise")
        {
            Min = 0.0f,
            Max = 1.0f,
            Value = _settings.GreenDenoise,
        };

        StrengthRB = new SettingsEntryFloatVM<string>(this, "StrengthRB")
        {
            Min = 0.0f,
            Max = 2.0f,
            Value = _settings.StrengthRB,
        };

        StrengthG = new SettingsEntryFloatVM<string>(this, "StrengthG")
        {
            Min = 0.0f,
            Max = 1.0f,
            Value = _settings.StrengthG,
        };

        SaturationGuard = new SettingsEntryFloatVM<string>(this, "SaturationGuard")
        {
            Min = 0.02f,
            Max = 0.10f,
            Value = _settings.SaturationGuard,
        };

        // The profile entry is tagged with the current profile value instead of a string, which
        // selects the enum ValueChanged overload.
        _profile = new SettingsEntryEnumerationVM<DenoiseProfile>(this, _settings.Profile);

        _isApplyingProfile = false;
    }

    public bool Enable
    {
        get => _enable;
        set
        {
            // The settings write and transform rebuild below run on every set, even when the value
            // is unchanged and no notification is raised.
            this.RaiseAndSetIfChanged(ref _enable, value);
            _videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    // Entry VMs
    public SettingsEntryIntVM Radius { get; }
    public SettingsEntryBoolVM UseSigmaMap { get; }
    public SettingsEntryBoolVM UseLumaGating { get; }
    public SettingsEntryFloatVM NoiseSigma { get; }
    public SettingsEntryFloatVM EpsK { get; }
    public SettingsEntryFloatVM EdgeThreshold { get; }
    public SettingsEntryFloatVM GreenWeight { get; }
    public SettingsEntryFloatVM GreenDenoise { get; }
    public SettingsEntryFloatVM StrengthRB { get; }
    public SettingsEntryFloatVM StrengthG { get; }
    public SettingsEntryFloatVM SaturationGuard { get; }
    public SettingsEntryEnumerationVM<DenoiseProfile> Profile => _profile;

    // Commands
    public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);
    /// <summary>
    /// Commands are created on first access and cached in their fields, so the UI gets the same
    /// instance each time.
    /// </summary>
    public ICommand ApplyProfileCommand => _applyProfileCommand ??= ReactiveCommand.Create(ApplyProfile);

    public void Dispose()
    {
    }

    // Int handler
    public void ValueChanged(int value, string tag, bool updating)
    {
        // An unknown tag throws before any settings field is touched and before the transform
        // update runs.
        switch (tag)
        {
            case "Radius":
                _settings.Radius = value;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(tag));
        }

        // Must run before the rebuild so that the Custom profile and the edited value are both in
        // the settings when transforms are recomputed.
        MarkAsCustomIfNeeded();
        _videoSource.UpdateProcessingTransforms();
    }

    // Bool handler
    public void ValueChanged(bool value, string tag, bool updating)
    {
        switch (tag)
        {
            case "UseSigmaMap":
                _settings.UseSigmaMap = value;
                break;
            case "UseLumaGating":
                _settings.UseLumaGating = value;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(tag));
        }

        MarkAsCustomIfNeeded();
        _videoSource.UpdateProcessingTransforms();
    }

    // Float handler
    public void ValueChanged(float value, string tag, bool updating)
    {
        switch (tag)
        {
            case "NoiseSigma":
                _settings.NoiseSigma = value;
                break;
            case "EpsK":
                _settings.EpsK = value;
                break;
            case "EdgeThreshold":
                _settings.EdgeThreshold = value;
                break;
            case "GreenWeight":
                _settings.GreenWeight = value;
                break;
            case "GreenDenoise":
                _settings.GreenDenoise = value;
                break;
            case "StrengthRB":
                _settings.StrengthRB = value;
                break;
            case "StrengthG":
                _settings.StrengthG = value;
                break;
            case "SaturationGuard":
                _settings.SaturationGuard = value;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(tag));
        }

        MarkAsCustomIfNeeded();
        _videoSource.UpdateProcessingTransforms();
    }

    // Enum handler
    public void ValueChanged(string value, DenoiseProfile tag, bool updating)
    {
        // A string that does not parse as a DenoiseProfile is ignored: no settings change and no
        // transform update.
        if (Enum.TryParse<DenoiseProfile>(value, out var profile))
        {
            _settings.Profile = profile;

            // Choosing Custom only records the choice and keeps the current values; any other
            // profile overwrites the parameters from that profile.
            if (profile != DenoiseProfile.Custom)
            {
                // Update UI to reflect profile
                _isApplyingProfile = true;
                // The finally clears the guard even if applying or refreshing throws, so later
                // user edits still mark the profile as Custom.
                try
                {
                    _settings.ApplyProfile();
                    UpdateAllFromSettings();
                }
                finally
                {
                    _isApplyingProfile = false;
                }
            }

            // Runs for Custom too, once per parsed selection, after the settings hold the final
            // values.
            _videoSource.UpdateProcessingTransforms();
        }
    }

    private void MarkAsCustomIfNeeded()
    {
        // Example: with profile set to a preset and no reload in progress, a Radius edit from 2 to
        // 3 sets Profile to Custom; a second edit finds Custom already and does nothing here.
        if (!_isApplyingProfile && _settings.Profile != DenoiseProfile.Custom)
        {
            _settings.Profile = DenoiseProfile.Custom;
            // Profile is a computed property over this field, so the explicit change notification
            // below is what lets bindings see the new entry.
            _profile = new SettingsEntryEnumerationVM<DenoiseProfile>(this, _settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
        }
    }

    private void ResetToDefaults()
    {
        _settings.ResetToDefaults();
        // Here the transforms are rebuilt before the entries are refreshed, so the pipeline
        // reflects the reset values even if the refresh throws.
        _videoSource.UpdateProcessingTransforms();
        _isApplyingProfile = true;
        try
        {
            UpdateAllFromSettings();
        }
        finally
        {
            _isApplyingProfile = false;
        }
    }

    private void ApplyProfile()
    {
        // Re-applies whatever profile is currently stored in the settings.
        _settings.ApplyProfile();
        _videoSource.UpdateProcessingTransforms();
        _isApplyingProfile = true;
        try
        {
            UpdateAllFromSettings();
        }
        finally
        {
            _isApplyingProfile = false;
        }
    }

    /// <summary>
    /// Copies every settings field into its entry and rebuilds the profile entry; callers set
    /// _isApplyingProfile first so these writes do not mark the profile as Custom.
    /// </summary>
    private void UpdateAllFromSettings()
    {
        Radius.Value = _settings.Radius;
        UseSigmaMap.Value = _settings.UseSigmaMap;
        UseLumaGating.Value = _settings.UseLumaGating;
        NoiseSigma.Value = _settings.NoiseSigma;
        EpsK.Value = _settings.EpsK;
        EdgeThreshold.Value = _settings.EdgeThreshold;
        GreenWeight.Value = _settings.GreenWeight;
        GreenDenoise.Value = _settings.GreenDenoise;
        StrengthRB.Value = _settings.StrengthRB;
        StrengthG.Value = _settings.StrengthG;
        SaturationGuard.Value = _settings.SaturationGuard;

        // Rebuilt after the numeric values so that the profile shown matches the settings once all
        // values are in place.
        _profile = new SettingsEntryEnumerationVM<DenoiseProfile>(this, _settings.Profile);
        this.RaisePropertyChanged(nameof(Profile));
    }
}
