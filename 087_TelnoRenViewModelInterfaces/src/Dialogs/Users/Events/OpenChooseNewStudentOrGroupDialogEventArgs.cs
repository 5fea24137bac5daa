/*
 * Standard EventArgs carrying the choose-new-student-or-group view model, set once in the
 * constructor, to the dialog opener.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;

public sealed class OpenChooseNewStudentOrGroupDialogEventArgs : EventArgs
{
    public IChooseNewStudentOrGroupVM ViewModel { get; }

    public OpenChooseNewStudentOrGroupDialogEventArgs(IChooseNewStudentOrGroupVM viewModel)
    {
        ViewModel = viewModel;
    }
}
