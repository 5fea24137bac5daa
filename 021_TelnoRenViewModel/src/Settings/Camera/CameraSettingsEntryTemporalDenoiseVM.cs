/*
 * Presents a video source's temporal denoise filter settings as bindable entries. Each edit is
 * written straight back into the source's settings object, and the source is then asked to rebuild
 * its processing transforms. Every entry is given this object as its callback, and the overload of
 * ValueChanged it reaches is picked by value and tag type: the floats and the bool are routed by a
 * string tag, debug mode and profile by their enum type. Editing a float or the bool while a
 * preset profile is active switches the profile to Custom and expands the panel. Choosing a
 * preset, or resetting, pushes the stored values back into the entries with _isApplyingProfile
 * set, so any ValueChanged calls this causes keep the profile.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Camera
{
    /// <summary>
    /// The four handler interfaces let this object be passed as the owner of every entry it
    /// creates, so every entry reports back here.
    /// </summary>
    public sealed class CameraSettingsEntryTemporalDenoiseVM : ReactiveObject,
ICameraSettingsEntryTemporalDenoiseVM,
    IHandleValueChangedHandler<float, string>,
    IHandleValueChangedHandler<bool, string>,
    IHandleValueChangedHandler<string, VideoTemporalDenoiseDebugModeEnum>,
    IHandleValueChangedHandler<string, VideoTemporalDenoiseProfileEnum>
    {
        private readonly VideoSource _videoSource;
        private ICommand? _resetToDefaultsCommand;
        /// <summary>
        /// Taken from videoSource.SettingsCommon once in the constructor; every handler writes
        /// through this reference before calling UpdateProcessingTransforms.
        /// </summary>
        private readonly VideoTemporalDenoiseFilterSettings _settings;
        /// <summary>
        /// Replaced by a new entry rather than changed in place; each replacement is followed by
        /// RaisePropertyChanged(Profile), since Profile only reads this field.
        /// </summary>
        private SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum> _profile;
        private bool _enable;
        /// <summary>
        /// True during construction, profile application and reset; the float and bool handlers
        /// check it before switching the profile to Custom.
        /// </summary>
        private bool _isApplyingProfile;
        private bool _isExpanded;

        public CameraSettingsEntryTemporalDenoiseVM(VideoSource videoSource)
        {
            ArgumentNullException.ThrowIfNull(videoSource);
            this._videoSource = videoSource;
            this._settings = videoSource.SettingsCommon.TemporalDenoiseFilterSettings;
            this._enable = this._settings.Enabled;
            // Set before any entry is built, so a ValueChanged call made while initial values are
            // assigned leaves the stored profile alone; it is cleared at the end of the
            // constructor.
            this._isApplyingProfile = true;
            this.Strength = new SettingsEntryFloatVM<string>(this, "Strength")
            {
                Min = 0.0f,
                Max = 1.6f,
                Value = this._settings.Strength
            };
            this.SigmaMotion = new SettingsEntryFloatVM<string>(this, "SigmaMotion")
            {
                Min = 0.04f,
                Max = 0.15f,
                Value = this._settings.SigmaMotion
            };
            this.MinBlend = new SettingsEntryFloatVM<string>(this, "MinBlend")
            {
                Min = 0.0f,
                Max = 0.1f,
                Value = this._settings.MinBlend
            };
            this.MaxBlend = new SettingsEntryFloatVM<string>(this, "MaxBlend")
            {
                Min = 0.6f,
                Max = 0.95f,
                Value = this._settings.MaxBlend
            };
            this.ClampK = new SettingsEntryFloatVM<string>(this, "ClampK")
            {
                Min = 0.0f,
                Max = 0.05f,
                Value = this._settings.ClampK
            };
            this.EdgeStop = new SettingsEntryFloatVM<string>(this, "EdgeStop")
            {
                Min = 0.0f,
                Max = 0.35f,
                Value = this._settings.EdgeStop
            };
            this.UseFilteredHistory = new SettingsEntryBoolVM<string>(this, "UseFilteredHistory")
            {
                Value = this._settings.UseFilteredHistory
            };
            this.DebugMode = new SettingsEntryEnumerationVM<VideoTemporalDenoiseDebugModeEnum>(
                this,
                this._settings.DebugMode);

            _profile = new SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum>(this,
               this._settings.Profile);

            this._isExpanded = false;
            this._isApplyingProfile = false;
        }

        public SettingsEntryFloatVM Strength { get; }
        public SettingsEntryFloatVM SigmaMotion { get; }
        public SettingsEntryFloatVM MinBlend { get; }
        public SettingsEntryFloatVM MaxBlend { get; }
        public SettingsEntryFloatVM ClampK { get; }
        public SettingsEntryFloatVM EdgeStop { get; }
        public SettingsEntryBoolVM UseFilteredHistory { get; }
        public SettingsEntryEnumerationVM<VideoTemporalDenoiseDebugModeEnum> DebugMode { get; }

        public SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum> Profile
        {
            get { return _profile; }
        }

        public bool Enable
        {
            get => this._enable;
            // The settings write and transform rebuild run on every set, even when the value is
            // unchanged, because RaiseAndSetIfChanged only gates the notification.
            set
            {
                this.RaiseAndSetIfChanged(ref this._enable, value);
                this._settings.Enabled = value;
                this._videoSource.UpdateProcessingTransforms();
            }
        }

        public bool IsExpanded
        {
            get => this._isExpanded;
            set => this.RaiseAndSetIfChanged(ref this._isExpanded, value);
        }

        /// <summary>
        /// Created on first read and cached in the field, so every binding gets the same command.
        /// </summary>
        public ICommand ResetToDefaultsCommand => 
            this._resetToDefaultsCommand ??= ReactiveCommand.Create(this.ResetToDefaults);

        /// <summary>
        /// Example: with a preset active, moving MaxBlend to 0.8 stores 0.8, stores Custom,
        /// rebuilds the profile entry, expands the panel and updates transforms; a second change
        /// while Custom skips the switch block.
        /// </summary>
        public void ValueChanged(float value, string tag, bool updating)
        {
            switch (tag)
            {
                case "Strength":
                    this._settings.Strength = value;
                    break;
                case "SigmaMotion":
                    this._settings.SigmaMotion = value;
                    break;
                case "MinBlend":
                    this._settings.MinBlend = value;
                    break;
                case "MaxBlend":
                    this._settings.MaxBlend = value;
                    break;
                case "ClampK":
                    this._settings.ClampK = value;
                    break;
                case "EdgeStop":
                    this._settings.EdgeStop = value;
                    break;
                default:
                    // An unknown tag throws here, before the profile switch and the transform
                    // update, so nothing besides the throw happens.
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }

            // user changed a value -> switch to Manual
            if (!this._isApplyingProfile &&
                this._settings.Profile != VideoTemporalDenoiseProfileEnum.Custom)
            {
                this._settings.Profile = VideoTemporalDenoiseProfileEnum.Custom;
                // The entry is rebuilt from the stored profile and announced, so bindings receive
                // an instance that shows Custom.
                this._profile = new SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum>(
                       this,
                       this._settings.Profile);
                this.RaisePropertyChanged(nameof(Profile));
                
                // Set through the property so the view is notified of the expansion.
                this.IsExpanded = true;
            }

            // Runs for every accepted tag, including changes echoed while a profile is being
            // applied.
            this._videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// Mirrors the float handler; UseFilteredHistory is the only tag accepted, and any other
        /// tag throws before anything is stored.
        /// </summary>
        public void ValueChanged(bool value, string tag, bool updating)
        {
            switch (tag)
            {
                case "UseFilteredHistory":
                    this._settings.UseFilteredHistory = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }

            // user changed a value -> switch to Manual
            if (!this._isApplyingProfile &&
                this._settings.Profile != VideoTemporalDenoiseProfileEnum.Custom)
            {
                this._settings.Profile = VideoTemporalDenoiseProfileEnum.Custom;
                this._profile = new SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum>(
                       this,
                       this._settings.Profile);
                this.RaisePropertyChanged(nameof(Profile));
                
                this.IsExpanded = true;
            }

            this._videoSource.UpdateProcessingTransforms();
        }

        public void ValueChanged(
            string value,
            VideoTemporalDenoiseDebugModeEnum tag,
            bool updating)
        {
            // A string that does not parse as a debug mode is ignored: no setting changes and no
            // transform update.
            if (Enum.TryParse(value, out VideoTemporalDenoiseDebugModeEnum mode))
            {
                this._settings.DebugMode = mode;
                this._videoSource.UpdateProcessingTransforms();
            }
        }

        public void ValueChanged(
            string value,
            VideoTemporalDenoiseProfileEnum tag,
            bool updating)
        {
            // An unparsable string is ignored entirely, leaving the stored profile and transforms
            // as they were.
            if (Enum.TryParse(value, out VideoTemporalDenoiseProfileEnum profile))
            {
                this._settings.Profile = profile;
                
                // Choosing Custom only records the choice; the current parameter values stay as
                // they are.
                if (profile != VideoTemporalDenoiseProfileEnum.Custom)
                {
                    // The flag keeps the entry writes in UpdateAllFromSettings from switching the
                    // profile back to Custom; finally clears it even if ApplyProfile or the
                    // refresh throws.
                    this._isApplyingProfile = true;
                    try
                    {
                        this._settings.ApplyProfile();
                        this.UpdateAllFromSettings();
                    }
                    finally
                    {
                        this._isApplyingProfile = false;
                    }
                }

                this._videoSource.UpdateProcessingTransforms();
            }
        }

        /// <summary>
        /// Transforms are updated right after the reset; the entries are then refreshed with the
        /// applying-profile flag set, so the ValueChanged calls that refresh triggers keep the
        /// reset profile.
        /// </summary>
        private void ResetToDefaults()
        {
            this._settings.ResetToDefaults();
            this._videoSource.UpdateProcessingTransforms();
            this._isApplyingProfile = true;
            try
            {
                this.UpdateAllFromSettings();
            }
            finally
            {
                this._isApplyingProfile = false;
            }
        }

        /// <summary>
        /// Copies every stored value into its entry and rebuilds the profile entry; callers set
        /// _isApplyingProfile first so these writes do not count as user edits.
        /// </summary>
        private void UpdateAllFromSettings()
        {
            this.Strength.Value = this._settings.Strength;
            this.SigmaMotion.Value = this._settings.SigmaMotion;
            this.MinBlend.Value = this._settings.MinBlend;
            this.MaxBlend.Value = this._settings.MaxBlend;
            this.ClampK.Value = this._settings.ClampK;
            this.EdgeStop.Value = this._settings.EdgeStop;
            this.UseFilteredHistory.Value = this._settings.UseFilteredHistory;
            // ToString yields the enum member name, the same form the debug mode handler parses
            // back with Enum.TryParse.
            this.DebugMode.Value = this._settings.DebugMode.ToString();
            
            this._profile = new SettingsEntryEnumerationVM<VideoTemporalDenoiseProfileEnum>(
                       this,
                       this._settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
        }
    }
}
