/*
 * Declares one entry in the monitor list: a display name, the Monitor it stands for, and a click
 * command.
 */
using System.Windows.Input;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace TelnoRen.ViewModel.Interfaces.Settings.Screen;

public interface IFeedbackScreenListItemVM
{
    public string Name { get; }
    public Monitor Monitor { get; }
    public ICommand ClickCommand { get; }
}
