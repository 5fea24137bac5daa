/*
 * Declares a data box option whose value is a single settable checked state.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxOptionBoolVM : IDataBoxOptionVM
    {
        bool IsChecked { get; set; }
    }
}
