/*
 * Exposes four integer crop margins and a read-only flag that tells whether cropping is active.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryCropVM
{
    int Bottom { get; set; }
    int Left { get; set; }
    int Right { get; set; }
    int Top { get; set; }

    bool IsCroppingActive { get; }
}
