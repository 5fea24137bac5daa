namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting holding an array of integer values.
/// </summary>
public interface ISettingExArrayLongVM : ISettingExVM, ISettingArrayVM<long>
{
}
