namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// An open (connection) setting with an on/off value that may override the device default.
/// </summary>
public interface ISettingOverrideValueBoolVM : ISettingOverrideVM, ISettingValueVM<bool>
{
}
