namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A device setting of a type the view has no editor for; its raw value is shown as is.
/// </summary>
public interface ISettingExValueObjectVM : ISettingExVM, ISettingValueVM<object>
{
}
