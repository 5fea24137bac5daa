/*
 * Binds a video source's unsharp filter settings to UI entries: an enable switch, a Default/Custom
 * mode picker, a strength for the default mode, and kernel sizes and amounts for luma and chroma
 * in custom mode. The entries report edits through the two ValueChanged overloads, which write the
 * matching field of UnsharpFilterSettings and rebuild processing transforms. The mode picker
 * drives UseCustom through its ValueChanged event. ResetValues reloads every entry from the
 * current settings, both at construction and after a reset replaces the settings object.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using ReactiveUI;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class CameraSettingsEntrySharpeningVM : ReactiveObject,
        ICameraSettingsEntrySharpeningVM,
        IHandleValueChangedHandler<int, string>,
        IHandleValueChangedHandler<float, string>
    {
        /// <summary>
        /// These strings must match the literals compared in ModesOnValueChanged and written in
        /// ResetValues.
        /// </summary>
        static readonly string[] SettingTypesList = new[] { "Default", "Custom" };

        readonly VideoSource _videoSource;
        bool _enable;
        bool _useCustom;

        private ICommand? _resetToDefaultsCommand;

        public CameraSettingsEntrySharpeningVM(VideoSource videoSource)
        {
            _videoSource = videoSource;
            // Goes through the Enable setter, so construction already writes Enabled back and
            // rebuilds transforms once.
            Enable = _videoSource.SettingsCommon.UnsharpFilterSettings.Enabled;

            Modes = new SettingsEntryEnumerationVM()
            {
                AvailableValues = new ReadOnlyCollection<string>(SettingTypesList)
            };
            Modes.ValueChanged += ModesOnValueChanged;

            DefaultModeStrength = new SettingsEntryFloatVM<string>(this, "DefaultModeStrength")
            {
                Min = 0f,
                Max = 1.5f,
            };

            // Keeps sizes odd: Increment 2 steps through 3, 5 and so on up to 13, and the
            // validator turns an even value into the odd one below it, so 8 becomes 7 and 4
            // becomes 3.
            CustomLumaSizeX = new SettingsEntryIntVM<string>(this, "CustomLumaSizeX")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => (v % 2 == 0) ? v - 1 : v,
            };

            CustomLumaSizeY = new SettingsEntryIntVM<string>(this, "CustomLumaSizeY")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => (v % 2 == 0) ? v - 1 : v,
            };

            CustomLumaAmount = new SettingsEntryFloatVM<string>(this, "CustomLumaAmount")
            {
                Min = -2f,
                Max = 2f,
            };

            // Same odd-size rule as the luma sizes.
            CustomChromaSizeX = new SettingsEntryIntVM<string>(this, "CustomChromaSizeX")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => (v % 2 == 0) ? v - 1 : v,
            };

            CustomChromaSizeY = new SettingsEntryIntVM<string>(this, "CustomChromaSizeY")
            {
                Min = 3,
                Max = 13,
                Increment = 2,
                NewValueValidator = v => (v % 2 == 0) ? v - 1 : v,
            };

            CustomChromaAmount = new SettingsEntryFloatVM<string>(this, "CustomChromaAmount")
            {
                Min = -2f,
                Max = 2f,
            };

            // Runs only after every entry exists, since ResetValues writes to each of them.
            ResetValues();
        }

        void ResetValues()
        {
            // Setting Modes.Value is the only path here to UseCustom; if the entry raises
            // ValueChanged for it, ModesOnValueChanged updates UseCustom and the settings.
            Modes.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.UseCustom ? "Custom" : "Default";

            DefaultModeStrength.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount;

            CustomLumaAmount.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaAmount;
            CustomLumaSizeX.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX;
            CustomLumaSizeY.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY;

            CustomChromaAmount.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaAmount;
            CustomChromaSizeX.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX;
            CustomChromaSizeY.Value = _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY;
        }

        public SettingsEntryFloatVM DefaultModeStrength { get; }

        public bool Enable
        {
            get => _enable;
            set
            {
                this.RaiseAndSetIfChanged(ref _enable, value);
                _videoSource.SettingsCommon.UnsharpFilterSettings.Enabled = value;
                _videoSource.UpdateProcessingTransforms();
            }
        }

        /// <summary>
        /// Like Enable, writes the settings and rebuilds transforms on every set, whether or not
        /// the value changed.
        /// </summary>
        public bool UseCustom
        {
            get => _useCustom;
            set
            {
                this.RaiseAndSetIfChanged(ref _useCustom, value);
                _videoSource.SettingsCommon.UnsharpFilterSettings.UseCustom = value;
                _videoSource.UpdateProcessingTransforms();
            }
        }

        public SettingsEntryEnumerationVM Modes { get; }

        public SettingsEntryIntVM CustomLumaSizeX { get; }

        public SettingsEntryIntVM CustomLumaSizeY { get; }

        public SettingsEntryFloatVM CustomLumaAmount { get; }

        public SettingsEntryIntVM CustomChromaSizeX { get; }

        public SettingsEntryIntVM CustomChromaSizeY { get; }

        public SettingsEntryFloatVM CustomChromaAmount { get; }

        /// <summary>
        /// Each tag is tested separately. An unknown tag writes nothing, yet transforms are still
        /// rebuilt. The updating flag is ignored, so every call rebuilds.
        /// </summary>
        public void ValueChanged(float value, string tag, bool updating)
        {
            if (tag == "CustomLumaAmount")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaAmount = value;
            }
            if (tag == "CustomChromaAmount")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaAmount = value;
            }
            if (tag == "DefaultModeStrength")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.DefaultModeLumaAmount = value;
            }
            _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// Same tag matching and unconditional rebuild as the float overload, for the four
        /// kernel-size entries.
        /// </summary>
        public void ValueChanged(int value, string tag, bool updating)
        {
            if (tag == "CustomLumaSizeX")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeX = value;
            }
            if (tag == "CustomLumaSizeY")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomLumaSizeY = value;
            }
            if (tag == "CustomChromaSizeX")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeX = value;
            }
            if (tag == "CustomChromaSizeY")
            {
                _videoSource.SettingsCommon.UnsharpFilterSettings.CustomChromaSizeY = value;
            }
            _videoSource.UpdateProcessingTransforms();
        }

        /// <summary>
        /// The bool argument is not used; any string other than Default or Custom leaves UseCustom
        /// as it is.
        /// </summary>
        void ModesOnValueChanged(string s, bool b)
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

        public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

        /// <summary>
        /// Builds a fresh settings object that keeps only the current Enable state, so every other
        /// field takes the new instance's defaults. That object replaces the source's
        /// UnsharpFilterSettings, transforms are rebuilt, and ResetValues then pulls the defaults
        /// into the entries.
        /// </summary>
        void ResetToDefaults()
        {
            var settings = new VideoUnsharpFilterSettings()
            {
                Enabled = Enable
            };
            _videoSource.SettingsCommon.UnsharpFilterSettings = settings;
            _videoSource.UpdateProcessingTransforms();
            ResetValues();

        }
    }
}
