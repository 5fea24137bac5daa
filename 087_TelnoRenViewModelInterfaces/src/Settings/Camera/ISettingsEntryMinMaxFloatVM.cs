namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A camera setting with a float value between Min and Max.
/// </summary>
public interface ISettingsEntryMinMaxFloatVM : ISettingsEntryMinMaxValueVM<float>
{
}
