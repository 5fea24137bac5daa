namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A text device setting whose value is picked from a list of allowed values.
/// </summary>
public interface ISettingExValuesStringVM : ISettingExValueStringVM, ISettingValuesVM<string>
{
}
