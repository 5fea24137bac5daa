namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting that is a command to run (DoCommand) rather than a value.
/// </summary>
public interface ISettingExValueActionVM : ISettingExVM, ISettingValueActionVM
{
}
