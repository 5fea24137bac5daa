/*
 * Pairs the video import view model with a callback that takes a nullable int; both are fixed at
 * construction, so the dialog handler can report its result back to the requester.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;

public sealed class OpenSelectStudentImportRecordingsDialogEventArgs : EventArgs
{ 
    public IImportVideoVM ViewModel { get; }

    public Action<int?> StudentSelectedAction { get; }

    public OpenSelectStudentImportRecordingsDialogEventArgs(IImportVideoVM viewModel, Action<int?> studentSelectedAction)
    {
        ViewModel = viewModel;
        StudentSelectedAction = studentSelectedAction;
    }
}
