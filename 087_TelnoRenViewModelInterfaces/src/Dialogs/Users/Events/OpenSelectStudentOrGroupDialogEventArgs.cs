/*
 * Standard EventArgs carrying the select-student-or-group dialog view model, fixed at
 * construction, to its opener.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;

public sealed class OpenSelectStudentOrGroupDialogEventArgs : EventArgs
{
    public ISelectStudentOrGroupDialogVM ViewModel { get; }

    public OpenSelectStudentOrGroupDialogEventArgs(ISelectStudentOrGroupDialogVM viewModel)
    {
        ViewModel = viewModel;
    }
}
