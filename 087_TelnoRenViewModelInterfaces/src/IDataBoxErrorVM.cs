/*
 * Declares a data box variant that adds only a read-only error message string to IDataBoxVM.
 */
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{

    public interface IDataBoxErrorVM : IDataBoxVM
    {
        string ErrorMessage { get; }
    }
}
