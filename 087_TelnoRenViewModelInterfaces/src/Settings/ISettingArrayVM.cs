/*
 * Generic setting holding a settable array of T; unlike ISettingValueVM, it does not extend
 * ISettingVM.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingArrayVM<T>
    {

        T[] Value { get; set; }
        
           
    }
}
