/*
 * Implements ICameraSettingsEntryGammaVM with auto-properties. Enable, SelectedPreset and
 * ShowCustomGammaInput are freely settable, while the reset command and Gamma have private setters
 * that nothing here calls.
 */
using System.Windows.Input;
using ReactiveUI;
using MelraLin.Video.Core;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryGammaDesignVM : ICameraSettingsEntryGammaVM
    {
        public bool Enable
        {
            get;
            set;
        }
        public GammaPreset SelectedPreset
        {
            get;
            set;
        }
        /// <summary>
        /// Stored separately, not derived from SelectedPreset, so picking a preset does not show or
        /// hide the custom input.
        /// </summary>
        public bool ShowCustomGammaInput
        {
            get;
            set;
        }
        public ICommand ResetToDefaultsCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Only this class could assign it, and it does not, so it reads null.
        /// </summary>
        public SettingsEntryFloatVM<string> Gamma
        {
            get;
            private set;
        }
    }
}
