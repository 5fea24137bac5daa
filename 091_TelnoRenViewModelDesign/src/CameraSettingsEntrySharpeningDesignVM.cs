/*
 * Implements ICameraSettingsEntrySharpeningVM with Enable and UseCustom as settable flags. The
 * mode list, the per-channel size and amount entries, the default strength and the reset command
 * all have private setters that are never called here, so they read null.
 */
using System.Windows.Input;
using ReactiveUI;
using MelraLin.Video.Core;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntrySharpeningDesignVM : ICameraSettingsEntrySharpeningVM
    {
        public bool Enable
        {
            get;
            set;
        }
        /// <summary>
        /// Independent of Enable and Modes; setting it does not fill in or clear the Custom
        /// entries.
        /// </summary>
        public bool UseCustom
        {
            get;
            set;
        }
        public SettingsEntryEnumerationVM Modes
        {
            get;
            private set;
        }
        /// <summary>
        /// Luma and chroma each get an X size and a Y size as integer entries plus an amount as a
        /// float entry, which makes six custom entries in all.
        /// </summary>
        public SettingsEntryIntVM CustomLumaSizeX
        {
            get;
            private set;
        }
        public SettingsEntryIntVM CustomLumaSizeY
        {
            get;
            private set;
        }
        public SettingsEntryFloatVM CustomLumaAmount
        {
            get;
            private set;
        }
        public SettingsEntryIntVM CustomChromaSizeX
        {
            get;
            private set;
        }
        public SettingsEntryIntVM CustomChromaSizeY
        {
            get;
            private set;
        }
        public SettingsEntryFloatVM CustomChromaAmount
        {
            get;
            private set;
        }
        public SettingsEntryFloatVM DefaultModeStrength
        {
            get;
            private set;
        }
        public ICommand ResetToDefaultsCommand
        {
            get;
            private set;
        }
    }
}
