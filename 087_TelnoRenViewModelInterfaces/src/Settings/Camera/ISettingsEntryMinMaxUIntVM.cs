namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A camera setting with a uint value between Min and Max.
/// </summary>
public interface ISettingsEntryMinMaxUIntVM : ISettingsEntryMinMaxValueVM<uint>
{
}
