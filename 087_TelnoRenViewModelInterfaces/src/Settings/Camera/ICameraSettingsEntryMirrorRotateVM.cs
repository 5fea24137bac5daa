/*
 * Holds settable flip and mirror flags, while quarter-turn rotation in either direction is offered
 * only as commands and never as a stored value.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryMirrorRotateVM
    {
        bool FlipImage { get; set; }
        
        bool MirrorImage { get; set; }

        ICommand Rotate90CCWCommand { get; }
            
        ICommand Rotate90CWCommand { get; }
    }
}
