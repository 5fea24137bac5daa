/*
 * Implements ICameraSettingsEntryColorSaturationVM with plain auto-properties. Each property holds
 * whatever a binding or caller assigns, and none of them raise change notifications.
 */
using System.Windows.Input;
using ReactiveUI;
using MelraLin.Video.Core;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryColorSaturationDesignVM : ICameraSettingsEntryColorSaturationVM
    {
        /// <summary>
        /// Starts null because nothing in this class creates the entry, so a caller must assign it
        /// before a view binds to its members.
        /// </summary>
        public SettingsEntryFloatVM<string> Saturation
        {
            get;
            set;
        }
        public bool Enable
        {
            get;
            set;
        }
        public ICommand ResetToDefaultsCommand
        {
            get;
            private set;
        }
    }
}
