/*
 * Implements ICameraSettingsEntryMirrorRotateVM. Flip and mirror are two independent settable
 * flags, and the two rotate commands have private setters that nothing in the class calls, so both
 * read null.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryMirrorRotateDesignVM : ICameraSettingsEntryMirrorRotateVM
    {
        public bool FlipImage
        {
            get;
            set;
        }
        public bool MirrorImage
        {
            get;
            set;
        }
        public ICommand Rotate90CCWCommand
        {
            get;
            private set;
        }
        public ICommand Rotate90CWCommand
        {
            get;
            private set;
        }
    }
}
