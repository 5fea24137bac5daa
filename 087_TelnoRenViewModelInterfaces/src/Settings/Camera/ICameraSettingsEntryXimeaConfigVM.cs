namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Configuration page of a XIMEA camera; it has no settings of its own to show and is disposed with
/// the device configuration.
/// </summary>
public interface ICameraSettingsEntryXimeaConfigVM : IDisposable
{
}
