/*
 * Binds a video source's gamma filter to an on/off flag and one bounded gamma value. It reads and
 * writes through the source's current settings object on every access rather than caching that
 * object. Reset replaces the object with a fresh one and then reloads the entry from it.
 */
using System.Windows.Input;

using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntryGammaVM : ViewModelBase, ICameraSettingsEntryGammaVM, IHandleValueChangedHandler<float, string>
    {
        private readonly VideoSource _videoSource;
        private bool _enable;
        private DelegateCommand _resetToDefaultsCommand;

        public CameraSettingsEntryGammaVM(VideoSource videoSource)
        {
            _videoSource = videoSource;

            Enable = _videoSource.SettingsCommon.GammaFilterSettings.Enabled;
            // Gamma is bounded to 0 through 2.2 and tagged with its own name, which ValueChanged
            // checks.
            Gamma = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(Gamma))
            {
                Min = 0f,
                Max = 2.2f,
                Value = _videoSource.SettingsCommon.GammaFilterSettings.Gamma
            };

            ResetValues();
        }

        public SettingsEntryMinMaxValueVM<float> Gamma { get; }

        public bool Enable
        {
            get => _enable;
            set
            {
                SetValue(ref _enable, value);
                _videoSource.SettingsCommon.GammaFilterSettings.Enabled = value;
            }
        }

        public ICommand ResetToDefaultsCommand =>
            _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new DelegateCommand(ResetToDefaults));

        /// <inheritdoc />
        public void ValueChanged(float value, string tag, bool updating)
        {
            if (tag == nameof(Gamma))
            {
                _videoSource.SettingsCommon.GammaFilterSettings.Gamma = value;
            }
        }

        private void ResetValues()
        {
            Gamma.Value = _videoSource.SettingsCommon.GammaFilterSettings.Gamma;
        }

        private void ResetToDefaults()
        {
            // The new object's own defaults apply. Enabled is copied so that a reset leaves the
            // on/off state unchanged, and ResetValues then pulls the default gamma into the entry.
            _videoSource.SettingsCommon.GammaFilterSettings = new VideoGammaFilterSettings
            {
                Enabled = Enable
            };
            ResetValues();
        }
    }
}
