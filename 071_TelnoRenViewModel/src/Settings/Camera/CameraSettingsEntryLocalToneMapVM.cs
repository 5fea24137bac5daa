/*
 * Keeps a camera video source's local tone-map filter settings and a bindable settings panel in
 * step. The constructor copies the stored settings into backing fields and float slider entries,
 * showing fractional values as percentages. Edits flow back through the property setters or
 * through ValueChanged, which each entry calls with its property name as the tag; each path writes
 * the stored settings and rebuilds the source's processing transforms. Choosing a named preset
 * fills every slider from that preset, while any later slider or algorithm change turns the preset
 * back to Custom. A reset command swaps in a fresh settings object and reloads the panel from it.
 */
using System;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.Effects;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Camera
{
    /// <summary>
    /// Registers itself as the value-changed handler of every float entry it creates, so all slider
    /// edits come back to this one class.
    /// </summary>
    public sealed class CameraSettingsEntryLocalToneMapVM : ReactiveObject, 
        ICameraSettingsEntryLocalToneMapVM,
        IHandleValueChangedHandler<float, string>
    {
        /// <summary>
        /// Every setter and handler writes through to this source's LocalToneMapFilterSettings and
        /// then calls UpdateProcessingTransforms so that the change takes effect.
        /// </summary>
        private readonly VideoSource _videoSource;
        private ICommand _resetToDefaultsCommand;
        private bool _enable;
        private VideoLocalToneMapFilter.Mode _algorithm;
        /// <summary>
        /// Mirrors the stored Preset; MarkAsCustom and the Algorithm setter change it without going
        /// through the Preset setter, so that ApplyPreset is not run again.
        /// </summary>
        private VideoLocalToneMapFilter.Preset _preset;
        private VideoLocalToneMapDebugModeEnum _debugMode;

        public CameraSettingsEntryLocalToneMapVM(VideoSource videoSource)
        {
            // Throws before any field is assigned, so a half-built view model never exists.
            ArgumentNullException.ThrowIfNull(videoSource);
            _videoSource = videoSource;

            // The backing fields are seeded directly rather than through the setters, so building
            // the view model does not write settings back or rebuild transforms.
            _enable = videoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled;
            _algorithm = videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm;
            _preset = videoSource.SettingsCommon.LocalToneMapFilterSettings.Preset;
            _debugMode = videoSource.SettingsCommon.LocalToneMapFilterSettings.DebugMode;

            // The tag passed here is the property name, which ValueChanged later matches against
            // its string case labels; both must stay identical.
            BaseRadiusPx = new SettingsEntryFloatVM<string>(this, nameof(BaseRadiusPx))
            {
                Min = 16,
                Max = 128,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.BaseRadiusPx,
                FormatString = "0",
                Increment = 8,
            };

            // Stored fractions are shown times 100: a stored 0.75 appears as "75%", and the 0 to
            // 200 range means a stored 0 to 2.
            Strength = new SettingsEntryFloatVM<string>(this, nameof(Strength))
            {
                Min = 0,
                Max = 200,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength * 100f,
                FormatString = "0'%'",
                Increment = 10,
            };

            DetailContrast = new SettingsEntryFloatVM<string>(this, nameof(DetailContrast))
            {
                Min = 0,
                Max = 200,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.DetailContrast * 100f,
                FormatString = "0'%'",
                Increment = 10,
            };

            ShadowBoost = new SettingsEntryFloatVM<string>(this, nameof(ShadowBoost))
            {
                Min = 0,
                Max = 100,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost * 100f,
                FormatString = "0'%'",
                Increment = 5,
            };

            HighlightCompress = new SettingsEntryFloatVM<string>(this, nameof(HighlightCompress))
            {
                Min = 0,
                Max = 100,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress * 100f,
                FormatString = "0'%'",
                Increment = 5,
            };

            // Kept on its stored 0 to 1 scale with two decimals, so no conversion is needed in
            // either direction.
            MidtonePivot = new SettingsEntryFloatVM<string>(this, nameof(MidtonePivot))
            {
                Min = 0,
                Max = 1,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.MidtonePivot,
                FormatString = "0.00",
                Increment = 0.05f,
            };

            // Unscaled like MidtonePivot, but limited to 0.1 to 0.5 in steps of 0.05.
            EdgeStop = new SettingsEntryFloatVM<string>(this, nameof(EdgeStop))
            {
                Min = 0.1f,
                Max = 0.5f,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.EdgeStop,
                FormatString = "0.00",
                Increment = 0.05f,
            };

            // Guided mode settings
            SecondaryRadiusPx = new SettingsEntryFloatVM<string>(this, nameof(SecondaryRadiusPx))
            {
                Min = 32,
                Max = 256,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.SecondaryRadiusPx,
                FormatString = "0",
                Increment = 16,
            };

            MultiScaleMix = new SettingsEntryFloatVM<string>(this, nameof(MultiScaleMix))
            {
                Min = 0,
                Max = 100,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.MultiScaleMix * 100f,
                FormatString = "0'%'",
                Increment = 5,
            };

            // Shown with three decimals because the 0.005 step would be lost at two.
            GuidedEpsilon = new SettingsEntryFloatVM<string>(this, nameof(GuidedEpsilon))
            {
                Min = 0.001f,
                Max = 0.1f,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.GuidedEpsilon,
                FormatString = "0.000",
                Increment = 0.005f,
            };

            LocalVsGlobalBalance = new SettingsEntryFloatVM<string>(this, nameof(LocalVsGlobalBalance))
            {
                Min = 0,
                Max = 100,
                Value = videoSource.SettingsCommon.LocalToneMapFilterSettings.LocalVsGlobalBalance * 100f,
                FormatString = "0'%'",
                Increment = 5,
            };
        }

        /// <summary>
        /// Setting any named preset reapplies it even when it is already selected; setting Custom
        /// only records the choice and leaves every value as it is.
        /// </summary>
        public VideoLocalToneMapFilter.Preset Preset
        {
            get => _preset;
            set
            {
                // The stored setting is written whether or not the value changed, and before
                // ApplyPreset runs, which later writes the same preset again.
                this.RaiseAndSetIfChanged(ref _preset, value);
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Preset = value;

                if (value != VideoLocalToneMapFilter.Preset.Custom)
                {
                    ApplyPreset(value);
                }
            }
        }

        /// <summary>
        /// Changing the algorithm makes the current values no longer match any named preset, so the
        /// preset falls back to Custom.
        /// </summary>
        public VideoLocalToneMapFilter.Mode Algorithm
        {
            get => _algorithm;
            set
            {
                Log.VM.Info($"LocalToneMapVM.Algorithm setter: {_algorithm} -> {value}");
                // The old value is kept so that the work below can be skipped when the new
                // algorithm equals the current one.
                var oldAlgorithm = _algorithm;
                this.RaiseAndSetIfChanged(ref _algorithm, value);

                // Only act if the value actually changed (RaiseAndSetIfChanged won't update if same value)
                if (!Equals(oldAlgorithm, _algorithm))
                {
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm = value;
                    Log.VM.Info("LocalToneMapVM.Algorithm: Settings updated, calling UpdateProcessingTransforms");
                    _videoSource.UpdateProcessingTransforms();
                    // Switching algorithm clears preset
                    if (_preset != VideoLocalToneMapFilter.Preset.Custom)
                    {
                        // Assigned to the field directly rather than through the Preset setter,
                        // which would call ApplyPreset for a non-Custom value; here the value is
                        // always Custom.
                        _preset = VideoLocalToneMapFilter.Preset.Custom;
                        _videoSource.SettingsCommon.LocalToneMapFilterSettings.Preset = VideoLocalToneMapFilter.Preset.Custom;
                        this.RaisePropertyChanged(nameof(Preset));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Algorithm, this writes and rebuilds even when the value is unchanged, and it
        /// leaves the preset alone.
        /// </summary>
        public VideoLocalToneMapDebugModeEnum DebugMode
        {
            get => _debugMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _debugMode, value);
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.DebugMode = value;
                _videoSource.UpdateProcessingTransforms();
            }
        }

        public SettingsEntryFloatVM BaseRadiusPx { get; }

        public SettingsEntryFloatVM Strength { get; }

        public SettingsEntryFloatVM DetailContrast { get; }

        public SettingsEntryFloatVM ShadowBoost { get; }

        public SettingsEntryFloatVM HighlightCompress { get; }

        public SettingsEntryFloatVM MidtonePivot { get; }

        public SettingsEntryFloatVM EdgeStop { get; }

        // Guided mode settings
        public SettingsEntryFloatVM SecondaryRadiusPx { get; }

        public SettingsEntryFloatVM MultiScaleMix { get; }

        public SettingsEntryFloatVM GuidedEpsilon { get; }

        public SettingsEntryFloatVM LocalVsGlobalBalance { get; }

        /// <summary>
        /// Writes and rebuilds on every set, including a set to the current value; the preset is
        /// not touched.
        /// </summary>
        public bool Enable
        {
            get => _enable;
            set
            {
                this.RaiseAndSetIfChanged(ref _enable, value);
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled = value;
                _videoSource.UpdateProcessingTransforms();
            }
        }

        /// <summary>
        /// Created on first access and cached in the field, so every later read returns the same
        /// command.
        /// </summary>
        public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

        /// <summary>
        /// Slider values arrive on their display scale; the percent-shown entries are divided by
        /// 100 before storing, e.g. a Strength of 120 is stored as 1.2.
        /// </summary>
        public void ValueChanged(float value, string tag, bool updating)
        {
            // When the update flag is set, nothing is written, no rebuild runs and the preset is
            // not changed.
            if (updating) return;

            // A tag that matches no case is ignored with no error; the strings must equal the
            // nameof values used in the constructor.
            switch (tag)
            {
                // Every case writes the setting, then rebuilds, then marks the preset Custom; that
                // order means the rebuild already sees the new value.
                case "BaseRadiusPx":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.BaseRadiusPx = value;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "Strength":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "DetailContrast":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.DetailContrast = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "ShadowBoost":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "HighlightCompress":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "MidtonePivot":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.MidtonePivot = value;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "EdgeStop":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.EdgeStop = value;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "SecondaryRadiusPx":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.SecondaryRadiusPx = value;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "MultiScaleMix":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.MultiScaleMix = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "GuidedEpsilon":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.GuidedEpsilon = value;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
                case "LocalVsGlobalBalance":
                    _videoSource.SettingsCommon.LocalToneMapFilterSettings.LocalVsGlobalBalance = value / 100f;
                    _videoSource.UpdateProcessingTransforms();
                    MarkAsCustom();
                    break;
            }
        }

        /// <summary>
        /// Raises a change notice only when the preset actually changes, so dragging a slider
        /// repeatedly produces one notice for Preset.
        /// </summary>
        private void MarkAsCustom()
        {
            if (_preset != VideoLocalToneMapFilter.Preset.Custom)
            {
                _preset = VideoLocalToneMapFilter.Preset.Custom;
                _videoSource.SettingsCommon.LocalToneMapFilterSettings.Preset = VideoLocalToneMapFilter.Preset.Custom;
                this.RaisePropertyChanged(nameof(Preset));
            }
        }

        /// <summary>
        /// Reads all target values from the filter that the preset produces, writing each one to
        /// both the panel and the stored settings.
        /// </summary>
        private void ApplyPreset(VideoLocalToneMapFilter.Preset preset)
        {
            // Algorithm is assigned first, directly rather than through its setter, so the chosen
            // preset is kept. It is saved here and reaches the image with the final rebuild below.
            var filter = preset.ToFilter();

            this.RaiseAndSetIfChanged(ref _algorithm, filter.Algorithm, nameof(Algorithm));
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm = filter.Algorithm;
            // Values go in on the display scale, so fractional preset values are multiplied by 100
            // just as in the constructor.
            BaseRadiusPx.Value = filter.BaseRadiusPx;
            Strength.Value = filter.Strength * 100f;
            DetailContrast.Value = filter.DetailContrast * 100f;
            ShadowBoost.Value = filter.ShadowBoost * 100f;
            HighlightCompress.Value = filter.HighlightCompress * 100f;
            MidtonePivot.Value = filter.MidtonePivot;
            EdgeStop.Value = filter.EdgeStop;
            SecondaryRadiusPx.Value = filter.SecondaryRadiusPx;
            MultiScaleMix.Value = filter.MultiScaleMix * 100f;
            GuidedEpsilon.Value = filter.GuidedEpsilon;
            LocalVsGlobalBalance.Value = filter.LocalVsGlobalBalance * 100f;

            // Apply additional settings
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.MinLocalGain = filter.MinLocalGain;
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.MaxLocalGain = filter.MaxLocalGain;
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.OperateOnLuma = filter.OperateOnLuma;
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.ChrominancePreserve = filter.ChrominancePreserve;
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.LocalVsGlobalBalance = filter.LocalVsGlobalBalance;

            // Filling the sliders marks the setup as custom, so the chosen preset is set back.
            _preset = preset;
            _videoSource.SettingsCommon.LocalToneMapFilterSettings.Preset = preset;
            this.RaisePropertyChanged(nameof(Preset));

            // One rebuild at the end picks up the algorithm, the sliders and the extra values
            // together.
            _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// Replaces the whole settings object, keeping only the current Enable state; all other
        /// settings take whatever the new object starts with.
        /// </summary>
        private void ResetToDefaults()
        {
            _videoSource.SettingsCommon.LocalToneMapFilterSettings = new VideoLocalToneMapFilterSettings()
            {
                Enabled = Enable,
            };
            // Rebuilds right away, so the image reflects the defaults before the panel is
            // refreshed from them.
            _videoSource.UpdateProcessingTransforms();

            // Goes through the setter, so a different default algorithm rebuilds once more and
            // sets the preset to Custom; if it matches the current one, _preset keeps its previous
            // value.
            Algorithm = _videoSource.SettingsCommon.LocalToneMapFilterSettings.Algorithm;
            // Each entry is reloaded from the new settings, using the same times-100 scale as the
            // constructor for the percent-shown values.
            BaseRadiusPx.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.BaseRadiusPx;
            Strength.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.Strength * 100f;
            DetailContrast.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.DetailContrast * 100f;
            ShadowBoost.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.ShadowBoost * 100f;
            HighlightCompress.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.HighlightCompress * 100f;
            MidtonePivot.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.MidtonePivot;
            EdgeStop.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.EdgeStop;
            SecondaryRadiusPx.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.SecondaryRadiusPx;
            MultiScaleMix.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.MultiScaleMix * 100f;
            GuidedEpsilon.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.GuidedEpsilon;
            LocalVsGlobalBalance.Value = _videoSource.SettingsCommon.LocalToneMapFilterSettings.LocalVsGlobalBalance * 100f;
        }
    }
}
