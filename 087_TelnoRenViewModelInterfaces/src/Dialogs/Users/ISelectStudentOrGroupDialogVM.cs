/*
 * Dialog composed of child view models for choosing, creating or editing a student or group and
 * for the current selection. It has start and cancel commands, and NewAssessmentRequested is an
 * Action event for subscribers. It is disposable.
 */
using TelnoRen.ViewModel.Interfaces.Users;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Users;

public interface ISelectStudentOrGroupDialogVM : IDisposable
{
    event Action NewAssessmentRequested;

    IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; }

    ICreateOrEditGroupVM CreateOrEditGroup { get; }
    ICreateOrEditStudentVM CreateOrEditStudent { get; }
    ISelectStudentOrGroupVM SelectedStudentOrGroup { get; }

    ICommand StartNewAssessmentCommand { get; }
    ICommand CancelNewAssessmentCommand { get; }
}
