/*
 * Edits a video source's lens correction settings: an enable flag, a grid display flag and three
 * coefficients K1, K2 and K3. Each coefficient is a spinner entry from -0.3 to 0.3 in steps of
 * 0.001. Changes to the entries come back through ValueChanged and are written by tag into the
 * source's current settings object. Reset installs a fresh settings object and then zeroes the
 * entries and turns the grid off.
 */
using System.Windows.Input;

using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntryLensCorrectVM : ViewModelBase, ICameraSettingsEntryLensCorrectVM, IHandleValueChangedHandler<float, string>
    {
        private readonly VideoSource _videoSource;
        private bool _enable;
        private DelegateCommand _resetToDefaultsCommand;
        private bool _showGrid;

        public CameraSettingsEntryLensCorrectVM(VideoSource videoSource)
        {
            _videoSource = videoSource;

            Enable = _videoSource.SettingsCommon.LensCorrectFilterSettings.Enabled;
            ShowGrid = _videoSource.SettingsCommon.LensCorrectFilterSettings.ShowGrid;
            // FormatString F5 shows five decimals, so one step of 0.001 appears as 0.00100.
            K1 = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(K1))
            {
                Min = -0.3f,
                Max = 0.3f,
                Increment = 0.001f,
                FormatString = "F5",
                ShowButtonSpinner = true,
                Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K1
            };

            K2 = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(K2))
            {
                Min = -0.3f,
                Max = 0.3f,
                Increment = 0.001f,
                FormatString = "F5",
                ShowButtonSpinner = true,
                Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K2
            };

            K3 = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(K3))
            {
                Min = -0.3f,
                Max = 0.3f,
                Increment = 0.001f,
                FormatString = "F5",
                ShowButtonSpinner = true,
                Value = _videoSource.SettingsCommon.LensCorrectFilterSettings.K3
            };
        }

        public SettingsEntryMinMaxValueVM<float> K1 { get; private set; }
        public SettingsEntryMinMaxValueVM<float> K2 { get; private set; }
        public SettingsEntryMinMaxValueVM<float> K3 { get; private set; }

        public bool ShowGrid
        {
            get => _showGrid;
            set
            {
                SetValue(ref _showGrid, value);
                _videoSource.SettingsCommon.LensCorrectFilterSettings.ShowGrid = value;
            }
        }

        public bool Enable
        {
            get => _enable;
            set
            {
                SetValue(ref _enable, value);
                _videoSource.SettingsCommon.LensCorrectFilterSettings.Enabled = value;
            }
        }

        public ICommand ResetToDefaultsCommand =>
            _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new DelegateCommand(ResetToDefaults));

        /// <inheritdoc />
        public void ValueChanged(float value, string tag, bool updating)
        {
            // These are separate if checks rather than else-if. At most one of them matches, and
            // any other tag is ignored.
            if (tag == nameof(K1))
            {
                _videoSource.SettingsCommon.LensCorrectFilterSettings.K1 = value;
            }

            if (tag == nameof(K2))
            {
                _videoSource.SettingsCommon.LensCorrectFilterSettings.K2 = value;
            }

            if (tag == nameof(K3))
            {
                _videoSource.SettingsCommon.LensCorrectFilterSettings.K3 = value;
            }
        }

        /// <summary>
        /// This uses the literal values 0 and false rather than reading them from the settings
        /// object. ShowGrid goes through its setter, so false is also written to the source.
        /// </summary>
        private void ResetValues()
        {
            K1.Value = 0f;
            K2.Value = 0f;
            K3.Value = 0f;
            ShowGrid = false;
        }

        private void ResetToDefaults()
        {
            // This must run before ResetValues so that the ShowGrid setter writes to the new
            // object rather than to the one being replaced.
            _videoSource.SettingsCommon.LensCorrectFilterSettings = new VideoLensCorrectFilterSettings
            {
                Enabled = Enable,
                ShowGrid = false
            };
            ResetValues();
        }
    }
}
