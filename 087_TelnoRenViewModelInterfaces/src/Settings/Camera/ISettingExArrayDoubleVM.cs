namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting holding an array of floating-point values.
/// </summary>
public interface ISettingExArrayDoubleVM : ISettingExVM, ISettingArrayVM<double>
{
}
