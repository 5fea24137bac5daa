namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// An open (connection) setting with a text value that may override the device default.
/// </summary>
public interface ISettingOverrideValueStringVM : ISettingOverrideVM, ISettingValueVM<string>
{
}
