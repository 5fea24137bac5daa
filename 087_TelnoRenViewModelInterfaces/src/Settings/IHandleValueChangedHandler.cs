/*
 * Callback receiving a new value of type T, a tag of type S and an updating flag.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface IHandleValueChangedHandler<T, S>
    {
        void ValueChanged(T value, S tag, bool updating);
    }
}
