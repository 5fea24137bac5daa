/*
 * Wraps one monitor as a clickable list entry whose command passes the entry itself back to the
 * owner's callback.
 */
using System;
using System.Windows.Input;
using MelraLin.Win32.Windowing;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

namespace TelnoRen.ViewModel.Settings.Screen;

public sealed class FeedbackScreenListItemVM : IFeedbackScreenListItemVM
{
    public FeedbackScreenListItemVM(Monitor monitor, Action<IFeedbackScreenListItemVM> onClick)
    {
        Monitor = monitor;
        // The label adds one to the monitor number, so Number 0 is shown as "Display 1".
        Name = $"Display {monitor.Number + 1}";
        this.ClickCommand = new DelegateCommand(() => onClick(this));
    }

    public string Name { get; }

    public Monitor Monitor { get; }

    public ICommand ClickCommand { get; }
}
