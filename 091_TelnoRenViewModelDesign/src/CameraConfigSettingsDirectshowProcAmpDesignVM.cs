/*
 * Supplies placeholder view models for the DirectShow processing-amplifier settings: brightness,
 * contrast, hue, saturation, sharpness, gamma, white balance, backlight compensation and gain. The
 * constructor creates nine separate setting objects, and each one builds a fresh int value entry
 * and a fresh bool auto entry. Update does nothing. RestoreDefaultsCommand and each setting's Name
 * are never assigned, so they stay null.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraConfigSettingsDirectshowProcAmpDesignVM : ICameraConfigSettingsDirectshowProcAmpVM
    {
        public CameraConfigSettingsDirectshowProcAmpDesignVM()
        {
            // Every property gets a new instance rather than a shared one, so the nine settings
            // never alias each other.
            Brightness = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Contrast = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Hue = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Saturation = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Sharpness = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Gamma = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            WhiteBalance = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            BacklightCompensation = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
            Gain = new CameraConfigSettingsDirectshowProcAmpSettingDesignVM();
        }

        /// <summary>
        /// No-op. The flag is ignored.
        /// </summary>
        public void Update(bool update = false)
        {
            
        }

        public ICommand RestoreDefaultsCommand { get; private set; }

        public ICameraConfigSettingsDirectshowProcAmpSettingVM Brightness { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Contrast { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Hue { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Saturation { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Sharpness { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gamma { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM WhiteBalance { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM BacklightCompensation { get; }
        public ICameraConfigSettingsDirectshowProcAmpSettingVM Gain { get; }
    }

    /// <summary>
    /// Holds one proc-amp setting. Its entries start from their own parameterless defaults, and
    /// Enabled starts false.
    /// </summary>
    public sealed class CameraConfigSettingsDirectshowProcAmpSettingDesignVM : ICameraConfigSettingsDirectshowProcAmpSettingVM
    {
        public CameraConfigSettingsDirectshowProcAmpSettingDesignVM()
        {
            Value = new SettingsEntryIntVM();
            
            Auto = new SettingsEntryBoolVM();
        }

        /// <summary>
        /// Has a private setter but is never set, so it reads null.
        /// </summary>
        public string Name { get; private set; }
        public SettingsEntryIntVM Value { get; }
        public bool Enabled { get; set; }
        public SettingsEntryBoolVM Auto { get; }
    }
}
