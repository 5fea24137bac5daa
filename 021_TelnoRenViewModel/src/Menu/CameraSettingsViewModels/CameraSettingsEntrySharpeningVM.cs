/*
 * Keeps the unsharp (sharpening) filter and show-edges filter settings of one video source in sync
 * with the settings page. The constructor and ResetValues load the source's current values into
 * the view-model entries. Each min/max entry is built with this class as its handler and a nameof
 * tag, and the two ValueChanged overloads pick the matching field by that tag. Mode selection
 * flows through ModesOnValueChanged into UseCustom. ResetToDefaults swaps in fresh settings
 * objects and then reloads every entry from them.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntrySharpeningVM : ViewModelBase, ICameraSettingsEntrySharpeningVM, 
        IHandleValueChangedHandler<int, string>,
        IHandleValueChangedHandler<float, string>
    {
        /// <summary>
        /// Shared settings owner; every setter and handler below writes straight into its
        /// SettingsCommon, so UI edits apply immediately.
        /// </summary>
        private readonly VideoSource _videoSource;
        private bool _enable;
        private bool _useCustom;
        private DelegateCommand _resetToDefaultsCommand;
        private bool _enableShowEdges;

        public CameraSettingsEntrySharpeningVM(VideoSource videoSource)
        {
            _videoSource = videoSource;
            // Going through the setters also writes the read value back to the source unchanged.
            this.Enable = _videoSource.SettingsCommon.UnsharpFilterSettings.Enabled;
            this.EnableShowEdges = videoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled;
            this.Modes = new SettingsEntryListValueVM<string> { AvailableValues = new ReadOnlyCollection<string>(new[] { "Default", "Custom" }) };
            this.Modes.ValueChanged += ModesOnValueChanged;
            // The nameof tag given here is the string the ValueChanged overloads compare against,
            // so renaming a property keeps both sides matched.
            this.DefaultModeStrength = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(DefaultModeStrength))
            {
                Min = 0.0f,
                Max = 1.5f,
            };
            // Kernel sizes stay odd: Increment 2 steps from 3 to 5 to 7, and the validator turns
            // an even value down to the odd one below it, e.g. 8 becomes 7 and 4 becomes 3, while
            // odd values pass through.
            this.CustomLumaSizeX = new SettingsEntryMinMaxValueVM<int, string>(this, nameof(CustomLumaSizeX))
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v,
            };
            this.CustomLumaSizeY = new SettingsEntryMinMaxValueVM<int, string>(this, nameof(CustomLumaSizeY))
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v,
            };
            this.CustomLumaAmount = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(CustomLumaAmount))
            {
                Min = -2.0f,
                Max = 2.0f,
            };
            this.CustomChromaSizeX = new SettingsEntryMinMaxValueVM<int, string>(this, nameof(CustomChromaSizeX))
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v,
            };
            this.CustomChromaSizeY = new SettingsEntryMinMaxValueVM<int, string>(this, nameof(CustomChromaSizeY))
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => v % 2 == 0 ? v - 1 : v,
            };
            this.CustomChromaAmount = new SettingsEntryMinMaxValueVM<float, string>(this, nameof(CustomChromaAmount))
            {
                Min = -2.0f,
                Max = 2.0f,
            };

            // Called after all entries exist, because it assigns to each of them.
            ResetValues();
        }

        /// <summary>
        /// Copies the source's current filter settings into the entries. Enable is not re-read
        /// here, so the sharpening on/off state is left as it is.
        /// </summary>
        private void ResetValues()
        {
            this.EnableShowEdges = _videoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled;
            this.Modes.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.UseCustom ? "Custom" : "Default";
            this.DefaultModeStrength.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount;
            this.CustomLumaAmount.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaAmount;
            this.CustomLumaSizeX.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX;
            this.CustomLumaSizeY.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY;
            this.CustomChromaAmount.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaAmount;
            this.CustomChromaSizeX.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX;
            this.CustomChromaSizeY.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY;
        }

        public SettingsEntryMinMaxValueVM<float> DefaultModeStrength { get; set; }

        public bool Enable
        {
            get => _enable;
            set
            {
                // The settings field is written after SetValue on every assignment, even when the
                // value did not change.
                SetValue(ref _enable, value);
                _videoSource.SettingsCommon.UnsharpFilterSettings.Enabled = value;
            }
        }

        public bool EnableShowEdges
        {
            get => _enableShowEdges;
            set
            {
                SetValue(ref _enableShowEdges, value);
                _videoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled = value;
            }
        }

        public bool UseCustom
        {
            get => _useCustom;
            set
            {
                SetValue(ref _useCustom, value);
                _videoSource.SettingsCommon.UnsharpFilterSettings.UseCustom = value;
            }
        }

        public SettingsEntryListValueVM<string> Modes { get; }
        public SettingsEntryMinMaxValueVM<int> CustomLumaSizeX { get; }
        public SettingsEntryMinMaxValueVM<int> CustomLumaSizeY { get; }
        public SettingsEntryMinMaxValueVM<float> CustomLumaAmount { get; } 
        public SettingsEntryMinMaxValueVM<int> CustomChromaSizeX { get; }
        public SettingsEntryMinMaxValueVM<int> CustomChromaSizeY { get; }
        public SettingsEntryMinMaxValueVM<float> CustomChromaAmount { get; }

        /// <summary>
        /// Each tag is checked on its own; a tag matching none of the names changes nothing.
        /// </summary>
        public void ValueChanged(float value, string tag, bool updating)
        {
            if (tag == nameof(CustomLumaAmount))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaAmount = value;
            }
            if (tag == nameof(CustomChromaAmount))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaAmount = value;
            }
            if(tag == nameof(DefaultModeStrength))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount = value;
            }
        }

        /// <summary>
        /// Integer counterpart for the four kernel-size entries, dispatched by tag the same way.
        /// </summary>
        public void ValueChanged(int value, string tag, bool updating)
        {
            if(tag == nameof(CustomLumaSizeX))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX = value;
            }
            if(tag == nameof(CustomLumaSizeY))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY = value;
            }
            if(tag == nameof(CustomChromaSizeX))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX = value;
            }
            if(tag == nameof(CustomChromaSizeY))
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY = value;
            }
        }

        /// <summary>
        /// Only the two listed mode strings switch UseCustom; any other value leaves it as it was.
        /// </summary>
        private void ModesOnValueChanged(string s, bool b)
        {
            if (s == "Default")
            {
                UseCustom = false;
            }
            else if (s == "Custom")
            {
                UseCustom = true;
            }
        }

        public ICommand ResetToDefaultsCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                return _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new DelegateCommand(ResetToDefaults));
            }
        }

        private void ResetToDefaults()
        {
            // A fresh settings object restores the defaults, but Enabled is carried over so a
            // reset does not turn sharpening on or off.
            _videoSource.SettingsCommon.UnsharpFilterSettings = new VideoUnsharpFilterSettings() {Enabled = this.Enable};
            _videoSource.SettingsCommon.ShowEdgesFilterSettings = new VideoShowEdgesFilterSettings();
            // Must run after the objects are replaced, otherwise the entries would show, and write
            // back, the old values.
            ResetValues();
        }
    }
}
