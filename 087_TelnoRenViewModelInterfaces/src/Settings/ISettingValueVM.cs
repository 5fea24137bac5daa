/*
 * A named setting carrying a settable value of type T.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingValueVM<T> : ISettingVM
    {

        T Value { get; set; }
 

    }
}
