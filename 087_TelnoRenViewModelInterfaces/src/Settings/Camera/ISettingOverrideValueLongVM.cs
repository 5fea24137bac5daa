namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// An open (connection) setting with an integer value that may override the device default.
/// </summary>
public interface ISettingOverrideValueLongVM : ISettingOverrideVM, ISettingValueVM<long>
{
}
