namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting with display metadata and a floating-point value.
/// </summary>
public interface ISettingExValueDoubleVM : ISettingExVM, ISettingValueVM<double>
{
}
