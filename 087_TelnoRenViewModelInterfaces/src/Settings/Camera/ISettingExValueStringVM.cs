namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting with display metadata and a text value.
/// </summary>
public interface ISettingExValueStringVM : ISettingExVM, ISettingValueVM<string>
{
}
