/*
 * Exposes a video source's denoise filter settings as editable entries: an on/off flag, five
 * bounded float values and one bounded integer value. Each entry is built with this object as its
 * change handler and its own property name as its tag. Edits therefore arrive in one of the two
 * ValueChanged overloads, which routes them by tag and writes the value into a cached settings
 * object. The reset command swaps a fresh settings object into the source and then copies its
 * values back into the entries.
 */
using System;
using System.Windows.Input;

using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntryDenoiseVM : ViewModelBase, ICameraSettingsEntryDenoiseVM,
        IHandleValueChangedHandler<float, string>, IHandleValueChangedHandler<int, string>
    {
        private readonly VideoSource _videoSource;
        private bool _enable;
        private DelegateCommand _resetToDefaultsCommand;
        /// <summary>
        /// Cached reference to the settings object being edited, and every write in this class goes
        /// here. ResetToDefaults assigns the new object to both this field and the source, so the
        /// two remain the same object.
        /// </summary>
        private VideoDenoiseFilterSettings _videoDenoiseFilterSettings;

        public CameraSettingsEntryDenoiseVM(VideoSource videoSource)
        {
            if (videoSource == null)
            {
                throw new ArgumentNullException(nameof(videoSource));
            }

            _videoSource = videoSource;
            // This is captured before Enable is set, because the Enable setter writes through this
            // reference.
            _videoDenoiseFilterSettings = videoSource.SettingsCommon.DenoiseFilterSettings;

            Enable = _videoDenoiseFilterSettings.Enabled;

            // The tag given here is what ValueChanged switches on. Both sides use nameof, so
            // renaming a property keeps them in step.
            NoiseLevel = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(NoiseLevel))
            {
                Min = 0.01f,
                Max = 1f,
                Value = _videoDenoiseFilterSettings.NoiseLevel
            };

            LerpCoefficient = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(LerpCoefficient))
            {
                Min = 0f,
                Max = 1f,
                Value = _videoDenoiseFilterSettings.LerpCoefficient
            };

            WeightThreshold = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(WeightThreshold))
            {
                Min = 0f,
                Max = 1f,
                Value = _videoDenoiseFilterSettings.WeightThreshold
            };

            CounterThreshold = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(CounterThreshold))
            {
                Min = 0f,
                Max = 1f,
                Value = _videoDenoiseFilterSettings.CounterThreshold
            };

            // GaussianSigma allows 1 to 10, rather than the 0 to 1 range of the threshold entries
            // above.
            GaussianSigma = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(GaussianSigma))
            {
                Min = 1f,
                Max = 10f,
                Value = _videoDenoiseFilterSettings.GaussianSigma
            };

            // This is the only integer entry, so its changes reach the int overload of
            // ValueChanged instead of the float one.
            WindowRadius = new SettingsEntryMinMaxValueVM<int, string>(this, nameof(WindowRadius))
            {
                Min = 1,
                Max = 10,
                Value = _videoDenoiseFilterSettings.WindowRadius
            };
        }

        public SettingsEntryMinMaxValueVM<float> CounterThreshold { get; }

        public bool Enable
        {
            get => _enable;
            set
            {
                SetValue(ref _enable, value);
                _videoDenoiseFilterSettings.Enabled = value;
            }
        }

        public SettingsEntryMinMaxValueVM<float> GaussianSigma { get; }

        public SettingsEntryMinMaxValueVM<float> LerpCoefficient { get; }

        public SettingsEntryMinMaxValueVM<float> NoiseLevel { get; }

        public ICommand ResetToDefaultsCommand =>
            _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new DelegateCommand(ResetToDefaults));

        public SettingsEntryMinMaxValueVM<float> WeightThreshold { get; }

        public SettingsEntryMinMaxValueVM<int> WindowRadius { get; }

        /// <inheritdoc />
        public void ValueChanged(float value, string tag, bool updating)
        {
            // Only float-typed tags are listed. Any other tag, including WindowRadius arriving as
            // a float, throws ArgumentOutOfRangeException.
            switch (tag)
            {
                case nameof(NoiseLevel):
                    _videoDenoiseFilterSettings.NoiseLevel = value;
                    break;
                case nameof(LerpCoefficient):
                    _videoDenoiseFilterSettings.LerpCoefficient = value;
                    break;
                case nameof(WeightThreshold):
                    _videoDenoiseFilterSettings.WeightThreshold = value;
                    break;
                case nameof(CounterThreshold):
                    _videoDenoiseFilterSettings.CounterThreshold = value;
                    break;
                case nameof(GaussianSigma):
                    _videoDenoiseFilterSettings.GaussianSigma = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tag));
            }
        }

        /// <inheritdoc />
        public void ValueChanged(int value, string tag, bool updating)
        {
            // Unlike the float overload, any other tag is ignored without error.
            if (tag == nameof(WindowRadius))
            {
                _videoDenoiseFilterSettings.WindowRadius = value;
            }
        }

        private void ResetToDefaults()
        {
            var videoSourceSettingsCommon = _videoSource.SettingsCommon;
            // A newly constructed settings object supplies the default values. Only Enabled is
            // carried over, so a reset does not switch the filter on or off.
            var videoDenoiseFilterSettings = new VideoDenoiseFilterSettings
            {
                Enabled = Enable
            };
            var denoiseFilterSettings = videoDenoiseFilterSettings;
            // Both the cache and the source get the new object; otherwise later edits would land
            // on the discarded one.
            _videoDenoiseFilterSettings = videoDenoiseFilterSettings;
            videoSourceSettingsCommon.DenoiseFilterSettings = denoiseFilterSettings;
            // Pushing the defaults back into each entry keeps the displayed values in line with
            // the new object.
            NoiseLevel.Value = _videoDenoiseFilterSettings.NoiseLevel;
            LerpCoefficient.Value = _videoDenoiseFilterSettings.LerpCoefficient;
            WeightThreshold.Value = _videoDenoiseFilterSettings.WeightThreshold;
            CounterThreshold.Value = _videoDenoiseFilterSettings.CounterThreshold;
            GaussianSigma.Value = _videoDenoiseFilterSettings.GaussianSigma;
            WindowRadius.Value = _videoDenoiseFilterSettings.WindowRadius;
        }
    }
}
