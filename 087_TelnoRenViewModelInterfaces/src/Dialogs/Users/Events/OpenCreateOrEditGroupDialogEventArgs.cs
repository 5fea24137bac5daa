/*
 * Standard EventArgs carrying the create-or-edit-group view model, set once in the constructor, to
 * the dialog opener.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;

public sealed class OpenCreateOrEditGroupDialogEventArgs : EventArgs
{
    public ICreateOrEditGroupVM ViewModel { get; }

    public OpenCreateOrEditGroupDialogEventArgs(ICreateOrEditGroupVM viewModel)
    {
        ViewModel = viewModel;
    }
}
