namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting with display metadata and an integer value.
/// </summary>
public interface ISettingExValueLongVM : ISettingExVM, ISettingValueVM<long>
{
}
