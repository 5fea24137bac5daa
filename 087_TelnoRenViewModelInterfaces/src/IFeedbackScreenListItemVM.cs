/*
 * The alias names the interop Monitor type, which lets the property below be called Monitor as
 * well without ambiguity.
 */
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IFeedbackScreenListItemVM
    {
        string Name { get; }
        Monitor Monitor { get; }
        ICommand ClickCommand { get; }
    }
}
