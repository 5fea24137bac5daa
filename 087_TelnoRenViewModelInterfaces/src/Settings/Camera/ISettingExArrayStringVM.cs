namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting holding an array of text values.
/// </summary>
public interface ISettingExArrayStringVM : ISettingExVM, ISettingArrayVM<string>
{
}
