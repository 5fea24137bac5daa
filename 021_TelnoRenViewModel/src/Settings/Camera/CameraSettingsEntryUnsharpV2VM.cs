/*
 * Exposes a video source's unsharp filter settings as editable entries and writes each edit back
 * into the source's settings object. After every edit it asks the source to rebuild its processing
 * transforms. The child entries call back through the ValueChanged overloads, keyed by a tag
 * string or by the profile enum. While _isApplyingProfile is set (during construction, reset and
 * preset application), values pushed from settings do not force the profile to Custom. A manual
 * edit does: it switches the profile to Custom and expands the panel.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class CameraSettingsEntryUnsharpV2VM : ReactiveObject, ICameraSettingsEntryUnsharpV2VM,
        IHandleValueChangedHandler<int, string>,
        IHandleValueChangedHandler<float, string>,
        IHandleValueChangedHandler<string, VideoUnsharpV2ProfileEnum>
    {
        #region constructors
        public CameraSettingsEntryUnsharpV2VM(VideoSource videoSource)
        {
            // Checked first, because the next line dereferences the source's settings.
            ArgumentNullException.ThrowIfNull(videoSource);
            _videoSource = videoSource;
            // All later edits write into this settings object, and each is followed by a call to
            // UpdateProcessingTransforms on the source.
            _settings = videoSource.SettingsCommon.UnsharpV2FilterSettings;

            // Assigns the backing field rather than Enable, so construction neither writes
            // settings back nor rebuilds transforms.
            _enable = _settings.Enabled;

            // Raised while the entries receive their initial values, so any ValueChanged callbacks
            // those assignments cause do not mark the profile Custom or expand the panel; it is
            // cleared at the end of the constructor.
            _isApplyingProfile = true;

            Sharpness = new SettingsEntryFloatVM<string>(this, "Sharpness")
            {
                Min = 0f,
                Max = 5f,
                Value = _settings.Sharpness
            };

            EdgeStop = new SettingsEntryFloatVM<string>(this, "EdgeStop")
            {
                Min = 0.18f,
                Max = 0.40f,
                Value = _settings.EdgeStop
            };

            HaloClamp = new SettingsEntryFloatVM<string>(this, "HaloClamp")
            {
                Min = 0.2f,
                Max = 1f,
                Value = _settings.HaloClamp
            };

            NoiseSigma = new SettingsEntryFloatVM<string>(this, "NoiseSigma")
            {
                Min = 0f,
                Max = 0.02f,
                Value = _settings.NoiseSigma
            };

            SaturationGuard = new SettingsEntryFloatVM<string>(this, "SaturationGuard")
            {
                Min = 0.02f,
                Max = 0.10f,
                Value = _settings.SaturationGuard
            };

            // The validator lowers an even value to the odd number below it, e.g. 6 becomes 5.
            // With Min 3, Max 13 and steps of 2, the reachable tap counts are 3, 5, … 13.
            TapsX = new SettingsEntryIntVM<string>(this, "TapsX")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                Value = _settings.TapsX,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v
            };

            TapsY = new SettingsEntryIntVM<string>(this, "TapsY")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                Value = _settings.TapsY,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v
            };

            // Built with this as its handler, so a profile selection comes back through the
            // enum-tagged ValueChanged overload.
            _profile = new SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum>(this, _settings.Profile);
            _isExpanded = false;
            _isApplyingProfile = false;
        }
        #endregion

        #region event handlers
        #endregion

        #region store
        #endregion

        #region protected
        #endregion

        #region private
        private readonly VideoSource _videoSource;
        private System.Windows.Input.ICommand? _resetToDefaultsCommand;
        private readonly VideoUnsharpV2FilterSettings _settings;
        private SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum> _profile;
        private bool _enable;
        /// <summary>
        /// True while values are copied from settings into entries rather than typed by the user.
        /// </summary>
        private bool _isApplyingProfile;
        private bool _isExpanded;
        /// <summary>
        /// Transforms are rebuilt from the defaulted settings before the entries are refreshed. The
        /// finally clears the flag even if the refresh throws; otherwise later user edits would
        /// never switch the profile to Custom.
        /// </summary>
        private void ResetToDefaults()
        {
            _settings.ResetToDefaults();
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
        /// Callers set _isApplyingProfile first. The profile entry is replaced rather than updated,
        /// so the Profile change notification is needed for bindings to see the new instance.
        /// </summary>
        private void UpdateAllFromSettings()
        {
            Sharpness.Value = _settings.Sharpness;
            EdgeStop.Value = _settings.EdgeStop;
            HaloClamp.Value = _settings.HaloClamp;
            NoiseSigma.Value = _settings.NoiseSigma;
            SaturationGuard.Value = _settings.SaturationGuard;
            TapsX.Value = _settings.TapsX;
            TapsY.Value = _settings.TapsY;

            _profile = new SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum>(this, _settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
        }
        #endregion

        #region public
        public SettingsEntryFloatVM Sharpness { get; }
        public SettingsEntryFloatVM EdgeStop { get; }
        public SettingsEntryFloatVM HaloClamp { get; }
        public SettingsEntryFloatVM NoiseSigma { get; }
        public SettingsEntryFloatVM SaturationGuard { get; }
        public SettingsEntryIntVM TapsX { get; }
        public SettingsEntryIntVM TapsY { get; }

        public SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum> Profile => _profile;

        public bool Enable
        {
            get => _enable;
            set
            {
                // RaiseAndSetIfChanged only guards the notification; the settings write and
                // transform rebuild happen on every set, even with an unchanged value.
                this.RaiseAndSetIfChanged(ref _enable, value);
                _settings.Enabled = value;
                _videoSource.UpdateProcessingTransforms();
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        /// <summary>
        /// Created on first access and cached in the field.
        /// </summary>
        public System.Windows.Input.ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

        /// <summary>
        /// An unknown tag throws before any setting or the profile changes.
        /// </summary>
        public void ValueChanged(int value, string tag, bool updating)
        {
            switch (tag)
            {
                case "TapsX":
                    _settings.TapsX = value;
                    break;
                case "TapsY":
                    _settings.TapsY = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }

            // Only a user edit on a non-Custom profile gets here. The new entry plus notification
            // makes the selector show Custom, and expanding the panel reveals the individual
            // controls.
            if (!_isApplyingProfile && _settings.Profile != VideoUnsharpV2ProfileEnum.Custom)
            {
                _settings.Profile = VideoUnsharpV2ProfileEnum.Custom;
                _profile = new SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum>(this, _settings.Profile);
                this.RaisePropertyChanged(nameof(Profile));
                IsExpanded = true;
            }

            // Runs for every accepted change, including those made while a profile is being
            // applied.
            _videoSource.UpdateProcessingTransforms();
        }

        public void ValueChanged(float value, string tag, bool updating)
        {
            switch (tag)
            {
                case "Sharpness":
                    _settings.Sharpness = value;
                    break;
                case "EdgeStop":
                    _settings.EdgeStop = value;
                    break;
                case "HaloClamp":
                    _settings.HaloClamp = value;
                    break;
                case "NoiseSigma":
                    _settings.NoiseSigma = value;
                    break;
                case "SaturationGuard":
                    _settings.SaturationGuard = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }

            // Same switch-to-Custom rule as the integer overload.
            if (!_isApplyingProfile && _settings.Profile != VideoUnsharpV2ProfileEnum.Custom)
            {
                _settings.Profile = VideoUnsharpV2ProfileEnum.Custom;
                _profile = new SettingsEntryEnumerationVM<VideoUnsharpV2ProfileEnum>(this, _settings.Profile);
                this.RaisePropertyChanged(nameof(Profile));
                IsExpanded = true;
            }

            _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// The profile arrives as text; a string that does not parse as a profile name is ignored,
        /// with no settings change and no transform rebuild.
        /// </summary>
        public void ValueChanged(string value, VideoUnsharpV2ProfileEnum tag, bool updating)
        {
            if (Enum.TryParse<VideoUnsharpV2ProfileEnum>(value, out var newProfile))
            {
                _settings.Profile = newProfile;

                // Choosing Custom keeps the current values. Any other profile loads its values
                // into settings, and the entries are refreshed under the flag so the chosen
                // profile is not immediately overwritten with Custom.
                if (newProfile != VideoUnsharpV2ProfileEnum.Custom)
                {
                    _isApplyingProfile = true;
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

                // Rebuilt for both Custom and preset selections, after the settings hold the
                // profile's values.
                _videoSource.UpdateProcessingTransforms();
            }
        }
        #endregion
    }
}
