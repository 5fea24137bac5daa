namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Configuration page of a PointGrey camera; it has no settings of its own to show and is
/// disposed with the device configuration.
/// </summary>
public interface ICameraSettingsEntryPointGreyConfigVM : IDisposable
{
}
