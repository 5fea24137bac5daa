namespace TelnoRen.ViewModel.Settings.Camera;

using System;
using MelraLin.Video.Core;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Camera settings VM for the chroma guided denoise post-processing filter
/// </summary>
public sealed class CameraSettingsEntryDenoiseChromaGuidedVM : 
    ReactiveObject,
    ICameraSettingsEntryDenoiseChromaGuidedVM,
    IHandleValueChangedHandler<int, string>,
    IHandleValueChangedHandler<float, string>,
    IHandleValueChangedHandler<string, ChromaDenoiseProfileEnum>
{
    readonly MelraLin.Collect.Core.Video.VideoSource _videoSource;
    private System.Windows.Input.ICommand? _resetToDefaultsCommand;
    private readonly VideoDenoiseChromaGuidedFilterSettings _settings;
    private SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum> _profile;
    private bool _enable;
    private bool _preserveLumaDetail;
    private bool _isApplyingProfile;
    private bool _isExpanded;

    /// <summary>
    /// Initializes a new instance of the CameraSettingsEntryDenoiseChromaGuidedVM class.
    /// </summary>
    /// <param name="videoSource">source of the video</param>
    public CameraSettingsEntryDenoiseChromaGuidedVM(MelraLin.Collect.Core.Video.VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource, nameof(videoSource));

        _videoSource = videoSource;
        // Holds the source's own settings object; every control writes into it directly.
        _settings = videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings;
        _enable = _settings.Enabled;
        _preserveLumaDetail = _settings.PreserveLumaDetail;

        // Set while the controls are built so that any value callbacks raised during construction
        // do not switch the profile to Custom.
        _isApplyingProfile = true;

        this.Radius = new SettingsEntryIntVM<string>(this, nameof(Radius))
        {
            Min = 1,
            Max = 3,
            Value = _settings.Radius,
        };

        this.SigmaSpatial = new SettingsEntryFloatVM<string>(this, nameof(SigmaSpatial))
        {
            Min = 1.0f,
            Max = 4.0f,
            Value = _settings.SigmaSpatial,
        };

        this.SigmaRange = new SettingsEntryFloatVM<string>(this, nameof(SigmaRange))
        {
            Min = 0.05f,
            Max = 0.2f,
            Value = _settings.SigmaRange,
        };

        this.LumaAlpha = new SettingsEntryFloatVM<string>(this, nameof(LumaAlpha))
        {
            Min = 0.0f,
            Max = 0.5f,
            Value = _settings.LumaAlpha,
        };

        this.ChromaAlpha = new SettingsEntryFloatVM<string>(this, nameof(ChromaAlpha))
        {
            Min = 0.5f,
            Max = 1.0f,
            Value = _settings.ChromaAlpha,
        };

        this.EdgeStop = new SettingsEntryFloatVM<string>(this, nameof(EdgeStop))
        {
            Min = 0.15f,
            Max = 0.35f,
            Value = _settings.EdgeStop,
        };

        _profile = new SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum>(
            this,
            _settings.Profile);

		// Both flags are cleared only after all controls exist, so later user edits do count as
		// hand tuning.
		_isExpanded = false;
		_isApplyingProfile = false;
	}

    #region SettingsEntryVM

    /// <summary>
    /// Gets the Spatial Radius control.
    /// </summary>
    public SettingsEntryIntVM Radius { get; }

    /// <summary>
    /// Gets the Spatial Sigma control.
    /// </summary>
    public SettingsEntryFloatVM SigmaSpatial { get; }

    /// <summary>
    /// Gets the Range Sigma control.
    /// </summary>
    public SettingsEntryFloatVM SigmaRange { get; }

    /// <summary>
    /// Gets the Luma Alpha control.
    /// </summary>
    public SettingsEntryFloatVM LumaAlpha { get; }

    /// <summary>
    /// Gets the Chroma Alpha control.
    /// </summary>
    public SettingsEntryFloatVM ChromaAlpha { get; }

    /// <summary>
    /// Gets the Edge Stop control.
    /// </summary>
    public SettingsEntryFloatVM EdgeStop { get; }

    /// <summary>
    /// Gets the Profile control.
    /// </summary>
    public SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum> Profile => _profile;

    #endregion


    #region ICameraSettingsEntryDenoiseChromaGuidedVM

    /// <summary>
    /// Determines if the chroma denoising filter is active
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            this.RaiseAndSetIfChanged(ref _enable, value);
            _settings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether luma detail should be preserved.
    /// When enabled, applies sharpening to recover detail that was smoothed during denoising.
    /// </summary>
    public bool PreserveLumaDetail
    {
        get => _preserveLumaDetail;
        set
        {
            this.RaiseAndSetIfChanged(ref _preserveLumaDetail, value);
            _settings.PreserveLumaDetail = value;
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the expander is expanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>
    /// Command to reset chroma guided denoise settings and parameters to defaults.
    /// </summary>
    public System.Windows.Input.ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    #endregion

    #region IHandleValueChangedHandler<int, string>

    /// <summary>
    /// handler for value-changed events from an int control
    /// </summary>
    /// <param name="value">the new control value</param>
    /// <param name="tag">"Radius"</param>
    /// <param name="updating">set if entry is updating</param>
    public void ValueChanged(int value, string tag, bool updating)
    {
        switch (tag)
        {
            case nameof(Radius):
                _settings.Radius = value;
                break;

            // Only the tags this VM registers are expected; any other tag throws.
            default: throw new ArgumentOutOfRangeException(nameof(tag));
        }

        // A hand edit to a parameter while a named profile is selected switches the profile to
        // Custom and expands the panel so the tuned values are visible; edits made while a profile
        // is applied are exempt.
        if (!_isApplyingProfile && _settings.Profile != ChromaDenoiseProfileEnum.Custom)
        {
            _settings.Profile = ChromaDenoiseProfileEnum.Custom;
            // The profile entry is rebuilt rather than updated, so the view must be told the
            // Profile property changed.
            _profile = new SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum>(
                this,
                _settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
            IsExpanded = true;
        }

        _videoSource.UpdateProcessingTransforms();
    }

    #endregion

    #region IHandleValueChangedHandler<float, string>

    /// <summary>
    /// handler for value-changed events from a float control
    /// </summary>
    /// <param name="value">the new control value</param>
    /// <param name="tag">"SigmaSpatial", "SigmaRange", "LumaAlpha", "ChromaAlpha", or "EdgeStop"</param>
    /// <param name="updating">set if entry is updating</param>
    public void ValueChanged(float value, string tag, bool updating)
    {
        switch (tag)
        {
            case nameof(SigmaSpatial):
                _settings.SigmaSpatial = value;
                break;

            case nameof(SigmaRange):
                _settings.SigmaRange = value;
                break;

            case nameof(LumaAlpha):
                _settings.LumaAlpha = value;
                break;

            case nameof(ChromaAlpha):
                _settings.ChromaAlpha = value;
                break;

            case nameof(EdgeStop):
                _settings.EdgeStop = value;
                break;

            // Only the five float tags listed above are expected; any other tag throws.
            default: throw new ArgumentOutOfRangeException(nameof(tag));
        }

        // Same switch to Custom as for the integer parameter.
        if (!_isApplyingProfile && _settings.Profile != ChromaDenoiseProfileEnum.Custom)
        {
            _settings.Profile = ChromaDenoiseProfileEnum.Custom;
            _profile = new SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum>(
                this,
                _settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
            IsExpanded = true;
        }

        _videoSource.UpdateProcessingTransforms();
    }

    #endregion

    #region IHandleValueChangedHandler<string, ChromaDenoiseProfileEnum>

    /// <summary>
    /// Handles value changes from the profile combobox.
    /// </summary>
    /// <param name="tag">Optional tag.</param>
    /// <param name="value">The string value from the combobox.</param>
    public void ValueChanged(string value, ChromaDenoiseProfileEnum tag, bool updating)
    {
        if (Enum.TryParse<ChromaDenoiseProfileEnum>(value, out var profile))
        {
            // Choosing Custom only records the choice and keeps the current parameter values.
            _settings.Profile = profile;

            if (profile != ChromaDenoiseProfileEnum.Custom)
            {
                // Applying a named profile writes every parameter control, which raises value
                // callbacks; the flag keeps those from flipping the profile back to Custom.
                _isApplyingProfile = true;
                try
                {
                    _settings.ApplyProfile();
                    UpdateAllFromSettings();
                }
                finally
                {
                    // Cleared in finally so a failure while applying a profile cannot leave hand
                    // edits permanently ignored.
                    _isApplyingProfile = false;
                }
            }

            // Strings that do not parse as a profile name change nothing and skip the transform
            // update.
            _videoSource.UpdateProcessingTransforms();
        }
    }

    #endregion

    private void ResetToDefaults()
    {
        // Reset goes through the settings object itself, so the controls must be refreshed from it
        // afterwards.
        _settings.ResetToDefaults();

        _videoSource.UpdateProcessingTransforms();

        // The transforms are rebuilt before the controls refresh; _isApplyingProfile is set
        // meanwhile, so the refresh does not mark the reset profile Custom.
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

    private void UpdateAllFromSettings()
    {
        this.Radius.Value = _settings.Radius;
        this.SigmaSpatial.Value = _settings.SigmaSpatial;
        this.SigmaRange.Value = _settings.SigmaRange;
        this.LumaAlpha.Value = _settings.LumaAlpha;
        this.ChromaAlpha.Value = _settings.ChromaAlpha;
        this.EdgeStop.Value = _settings.EdgeStop;
        // The profile entry is rebuilt last so it reflects whatever profile the settings hold
        // after the parameter writes above.
        _profile = new SettingsEntryEnumerationVM<ChromaDenoiseProfileEnum>(
            this,
            _settings.Profile);
        this.RaisePropertyChanged(nameof(Profile));
    }
}
