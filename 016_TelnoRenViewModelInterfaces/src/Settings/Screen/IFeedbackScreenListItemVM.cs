/*
 * One selectable monitor entry, made of a display name, the Monitor it stands for and a click
 * command.
 */
using System.Windows.Input;
using MelraLin.Win32.Windowing;

namespace TelnoRen.ViewModel.Interfaces.Settings.Screen;

public interface IFeedbackScreenListItemVM
{
    string Name { get; }

    Monitor Monitor { get; }

    ICommand ClickCommand { get; }
}
