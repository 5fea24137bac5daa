namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A floating-point device setting with optional default, bounds and step.
/// </summary>
public interface ISettingExValueDoubleRangeVM : ISettingExValueDoubleVM, ISettingValueDoubleRangeVM
{
}
