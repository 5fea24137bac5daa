/*
 * Shows a wait dialog with header, message, progress and optional cancelling. StateChanged is a
 * settable delegate property, not an event, so assigning it replaces any earlier handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IPleaseWaitDialogVM : IDialogVM
    {
        string DialogHeader { get; }
        string Message { get; }
        double Progress { get; set; }
        bool Cancellable { get; set; }
        /// <summary>
        /// Read-only beside the settable Cancellable flag.
        /// </summary>
        Visibility CancelVisibility { get; }
        ICommand CancelCommand { get; }
        bool IsProgressIndeterminate { get; }
        string MessageTitle { get; }
        Action<WaitDialogViewMode> StateChanged { get; set; }
    }
}
