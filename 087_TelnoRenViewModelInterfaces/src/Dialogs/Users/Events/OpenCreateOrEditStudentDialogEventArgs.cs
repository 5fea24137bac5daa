/*
 * Standard EventArgs carrying the create-or-edit-student view model, set once in the constructor,
 * to the dialog opener.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;

public sealed class OpenCreateOrEditStudentDialogEventArgs : EventArgs
{
    public ICreateOrEditStudentVM ViewModel { get; }

    public OpenCreateOrEditStudentDialogEventArgs(ICreateOrEditStudentVM viewModel)
    {
        ViewModel = viewModel;
    }
}
