using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Login dialog for the online account: the generic login form shown as a dialog, with
    /// per-field validation messages.
    /// </summary>
    public interface IObvaNexLoginDialogVM : IGenericLoginVM, IDialogVM, IDataErrorInfo
    {
    }
}
