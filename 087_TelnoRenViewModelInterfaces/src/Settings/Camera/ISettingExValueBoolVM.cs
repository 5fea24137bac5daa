namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting with display metadata and an on/off value.
/// </summary>
public interface ISettingExValueBoolVM : ISettingExVM, ISettingValueVM<bool>
{
}
