/*
 * List entry for one monitor in the feedback screen picker, holding its interop handle, a display
 * label and a command that hands this item to the owner's callback.
 */
using System;
using System.Windows.Input;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Settings.Screen;

public sealed class FeedbackScreenListItemVM : IFeedbackScreenListItemVM
{
    public FeedbackScreenListItemVM(MelraLin.Win32.Windowing.Monitor monitor, Action<IFeedbackScreenListItemVM> onClick)
    {
        Monitor = monitor.InteropMonitor;
        // Monitor Number 0 is labelled "Display 1".
        Name = $"Display {monitor.Number + 1}";
        ClickCommand = ReactiveCommand.Create(() => onClick(this));
    }

    public string Name { get; }

    public Monitor Monitor { get; }

    public ICommand ClickCommand { get; }
}
