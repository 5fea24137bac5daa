/*
 * Implements ICameraSettingsEntryToneMapSimpleVM with settable Enable, SelectedPreset and
 * ResetToDefaultsCommand, plus four getter-only float entries that nothing initializes.
 */
using System.Windows.Input;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryToneMapSimpleDesignVM : ICameraSettingsEntryToneMapSimpleVM
    {
        public bool Enable
        {
            get;
            set;
        }
        public SettingsEntryFloatVM Brightness
        {
            get;
        }
        public SettingsEntryFloatVM ShadowLift
        {
            get;
        }
        public SettingsEntryFloatVM HighlightRecovery
        {
            get;
        }
        public SettingsEntryFloatVM LocalContrast
        {
            get;
        }
        /// <summary>
        /// Plain auto-property, so choosing a preset does not touch Brightness, ShadowLift,
        /// HighlightRecovery or LocalContrast.
        /// </summary>
        public ToneMapSimplePreset SelectedPreset
        {
            get;
            set;
        }
        /// <summary>
        /// Publicly settable so a caller can attach a command; it stays null until one does.
        /// </summary>
        public ICommand ResetToDefaultsCommand
        {
            get;
            set;
        }
    }
}
