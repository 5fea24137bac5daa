namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// Playback variant of the plate layout settings: the gap and position of a recorded take, with
/// nothing on top of the base contract (the live variant adds detection and layout selection).
/// </summary>
public interface ISensorPlateLayoutSettingsPlaybackVM : ISensorPlateLayoutSettingsVM
{
}
