/*
 * Describes a please-wait dialog: header, title and message text, progress that may be
 * indeterminate, and optional cancellation.
 */
using System.Windows.Input;
using System.Windows;

namespace TelnoRen.ViewModel.Interfaces;

public interface IPleaseWaitDialogVM : IDialogVM
{
    string DialogHeader { get; }

    string Message { get; }

    double Progress { get; set; }

    bool Cancellable { get; set; }

    Visibility CancelVisibility { get; }

    ICommand CancelCommand { get; }

    bool IsProgressIndeterminate { get; }

    string MessageTitle { get;  }


    /// <summary>
    /// A settable callback rather than an event, so assigning it replaces any previous handler.
    /// </summary>
    Action<WaitDialogViewMode>? StateChanged { get; set; }
}
