namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// An integer device setting with optional default, bounds and step.
/// </summary>
public interface ISettingExValueLongRangeVM : ISettingExValueLongVM, ISettingValueLongRangeVM
{
}
