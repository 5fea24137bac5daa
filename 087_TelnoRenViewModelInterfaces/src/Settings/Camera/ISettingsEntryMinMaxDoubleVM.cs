namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A camera setting with a double value between Min and Max.
/// </summary>
public interface ISettingsEntryMinMaxDoubleVM : ISettingsEntryMinMaxValueVM<double>
{
}
