namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A camera setting with a int value between Min and Max.
/// </summary>
public interface ISettingsEntryMinMaxIntVM : ISettingsEntryMinMaxValueVM<int>
{
}
