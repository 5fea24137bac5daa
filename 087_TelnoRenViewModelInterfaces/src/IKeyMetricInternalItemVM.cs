/*
 * Pairs a string Key with an untyped object Value, so consumers must check the value's runtime
 * type.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IKeyMetricInternalItemVM
    {
        string Key { get; }

        object Value { get; }
    }
}
