/*
 * Contract for an image orientation view model: two settable toggles for flipping and mirroring,
 * and two commands that rotate by ninety degrees clockwise or counter-clockwise.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICameraSettingsEntryMirrorRotateVM
    {
        bool FlipImage { get; set; }
        bool MirrorImage { get; set; }
        ICommand Rotate90CCWCommand { get; }
        ICommand Rotate90CWCommand { get; }
    }
}
