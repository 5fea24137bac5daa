namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// An open (connection) setting with a floating-point value that may override the device default.
/// </summary>
public interface ISettingOverrideValueDoubleVM : ISettingOverrideVM, ISettingValueVM<double>
{
}
