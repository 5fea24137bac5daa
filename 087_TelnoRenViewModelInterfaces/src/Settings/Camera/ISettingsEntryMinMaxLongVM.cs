namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A camera setting with a long value between Min and Max.
/// </summary>
public interface ISettingsEntryMinMaxLongVM : ISettingsEntryMinMaxValueVM<long>
{
}
