/*
 * Generic callbacks that receive a new value and an updating flag; the second form also passes a
 * tag of type S to tell apart where the value came from.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHandleValueChangedHandler<T>
    {
        void ValueChanged(T value, bool updating);
    }

    public interface IHandleValueChangedHandler<T, S>
    {
        void ValueChanged(T value, S tag, bool updating);
    }
}
