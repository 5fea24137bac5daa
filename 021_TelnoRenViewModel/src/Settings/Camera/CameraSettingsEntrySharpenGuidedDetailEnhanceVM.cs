/*
 * Exposes one video source's guided detail-enhance filter settings as bindable entries: five
 * numeric entries, a profile picker, an enable switch, an expanded state and a reset command. Each
 * entry reports edits through a ValueChanged overload, which writes the settings object and asks
 * the video source to rebuild its processing transforms. The _isApplyingProfile flag separates
 * user edits from refreshes done in code. A user edit switches the profile to Custom, while the
 * constructor, a preset apply and a reset set the flag first so their refreshes leave the profile
 * alone.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class CameraSettingsEntrySharpenGuidedDetailEnhanceVM :
        ReactiveObject,
        ICameraSettingsEntrySharpenGuidedDetailEnhanceVM,
        IHandleValueChangedHandler<int, string>,
        IHandleValueChangedHandler<float, string>,
        IHandleValueChangedHandler<string, GuidedDetailEnhanceProfile>
    {
        readonly VideoSource _videoSource;

        private ICommand? _resetToDefaultsCommand;
        readonly VideoGuidedDetailEnhanceFilterSettings _settings;

        /// <summary>
        /// Replaced with a new enumeration entry, never mutated, whenever the profile changes in
        /// code; each replacement is followed by a Profile change notification so bindings pick up
        /// the new object.
        /// </summary>
        SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile> _profile;
        bool _enable;
        /// <summary>
        /// True while values are pushed in from settings rather than edited by the user; both
        /// numeric ValueChanged overloads check it before forcing the profile to Custom.
        /// </summary>
        bool _isApplyingProfile;
        bool _isExpanded;


        public CameraSettingsEntrySharpenGuidedDetailEnhanceVM(VideoSource videoSource)
        {
            ArgumentNullException.ThrowIfNull(videoSource);
            _videoSource = videoSource;

            _settings = videoSource.SettingsCommon.GuidedDetailEnhanceFilterSettings;
            _enable = _settings.Enabled;

            // Raised during construction so that, if setting an entry's Value calls back into
            // ValueChanged, the initial values read from settings are not taken as user edits that
            // turn the profile into Custom.
            _isApplyingProfile = true;

            var strength = new SettingsEntryFloatVM<string>(this, "Strength")
            {
                Min = 0.0f,
                Max = 3.0f,
                Value = _settings.Strength
            };
            Strength = strength;
            var radius = new SettingsEntryIntVM<string>(this, "Radius")
            {
                Min = 1,
                Max = 16,
                Value = _settings.Radius
            };
            Radius = radius;
            var epsilon = new SettingsEntryFloatVM<string>(this, "Epsilon")
            {
                Min = 1e-6f,
                Max = 0.01f,
                Value = _settings.Epsilon
            };
            Epsilon = epsilon;

            var saturationGuard = new SettingsEntryFloatVM<string>(this, "SaturationGuard")
            {
                Min = 0.0f,
                Max = 1f,
                Value = _settings.SaturationGuard
            };
            SaturationGuard = saturationGuard;

            var noiseSigma = new SettingsEntryFloatVM<string>(this, "NoiseSigma")
            {
                Min = 0.0f,
                Max = 0.02f,
                Value = _settings.NoiseSigma
            };
            NoiseSigma = noiseSigma;

            _profile = new SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile>(this, _settings.Profile);

            _isExpanded = false;

            _isApplyingProfile = false;
        }

        public SettingsEntryFloatVM Strength { get; }
        public SettingsEntryIntVM Radius { get; }
        public SettingsEntryFloatVM Epsilon { get; }
        public SettingsEntryFloatVM SaturationGuard { get; }
        public SettingsEntryFloatVM NoiseSigma { get; }

        public SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile> Profile => _profile;

        /// <summary>
        /// Writes through to the settings and rebuilds transforms on every set, even when
        /// RaiseAndSetIfChanged finds the value unchanged.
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

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

        /// <summary>
        /// Only the Radius entry reports ints; any other tag throws ArgumentOutOfRangeException
        /// before anything is written. When updating is true the value is still stored but
        /// UpdateProcessingTransforms is skipped.
        /// </summary>
        public void ValueChanged(int value, string tag, bool updating)
        {
            if (tag == "Radius")
                _settings.Radius = value;
            else
                throw new ArgumentOutOfRangeException(nameof(tag));

            //Changing any numeric value marks the profile as custom:
            if (!_isApplyingProfile)
            {
                // Example: with a preset profile active, moving Radius from 4 to 6 sets the
                // profile to Custom, swaps in a Profile entry showing Custom and expands the
                // section; once the profile is Custom, later edits skip this block.
                if (_settings.Profile != GuidedDetailEnhanceProfile.Custom)
                {
                    _settings.Profile = GuidedDetailEnhanceProfile.Custom;
                    _profile = new SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile>(this, _settings.Profile);
                    this.RaisePropertyChanged(nameof(Profile));
                    IsExpanded = true;
                }
            }

            if (!updating)
                _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// Same flow as the int overload for the four float entries; an unknown tag throws before
        /// the profile or transforms are touched.
        /// </summary>
        public void ValueChanged(float value, string tag, bool updating)
        {
            switch (tag)
            {
                case "Strength":
                    _settings.Strength = value;
                    break;
                case "Epsilon":
                    _settings.Epsilon = value;
                    break;
                case "SaturationGuard":
                    _settings.SaturationGuard = value;
                    break;
                case "NoiseSigma":
                    _settings.NoiseSigma = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }

            //Changing any numeric value marks the profile as custom:
            if (!_isApplyingProfile)
            {
                if (_settings.Profile != GuidedDetailEnhanceProfile.Custom)
                {
                    _settings.Profile = GuidedDetailEnhanceProfile.Custom;
                    _profile = new SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile>(this, _settings.Profile);
                    this.RaisePropertyChanged(nameof(Profile));
                    IsExpanded = true;
                }
            }

            if (!updating)
                _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// The tag argument is not used. A string that does not parse as a profile is ignored, with
        /// no settings change and no rebuild. Custom is only recorded; any other profile is applied
        /// through ApplyProfile and the entries are refreshed under the flag, which the finally
        /// block clears even if the apply throws.
        /// </summary>
        public void ValueChanged(string value, GuidedDetailEnhanceProfile tag, bool updating)
        {
            if (Enum.TryParse<GuidedDetailEnhanceProfile>(value, out var profile))
            {
                _settings.Profile = profile;

                if (profile != GuidedDetailEnhanceProfile.Custom)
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

                _videoSource.UpdateProcessingTransforms();
            }
        }

        void ResetToDefaults()
        {
            // As with a preset change, this path raises the profile flag, so the refresh below
            // does not mark the profile Custom.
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
        /// Copies every value from settings into its entry and replaces the Profile entry; callers
        /// raise _isApplyingProfile first so these writes are not treated as user edits.
        /// </summary>
        void UpdateAllFromSettings()
        {
            Strength.Value = _settings.Strength;
            Radius.Value = _settings.Radius;
            Epsilon.Value = _settings.Epsilon;
            SaturationGuard.Value = _settings.SaturationGuard;
            NoiseSigma.Value = _settings.NoiseSigma;
            _profile = new SettingsEntryEnumerationVM<GuidedDetailEnhanceProfile>(this, _settings.Profile);
            this.RaisePropertyChanged(nameof(Profile));
        }
    }
}
