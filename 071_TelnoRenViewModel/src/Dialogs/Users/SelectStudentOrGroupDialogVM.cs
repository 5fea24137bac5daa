/*
 * Drives a dialog that starts a new assessment for a chosen student or golfer group. Four child
 * view models are injected and exposed to the view, and the selection child supplies the item that
 * StartNewAssessment reads. Starting sets the active student service's session type and its active
 * student or group, raises NewAssessmentRequested, then closes the dialog. A group with no
 * students blocks the start with an info message and leaves the dialog open. Disposal passes
 * through to the selection child.
 */
using System;
using System.Windows.Input;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using ReactiveUI;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Dialogs.Users;

public class SelectStudentOrGroupDialogVM : MelraLin.WpfFramework.VM.ViewModelDialogReactiveBase, ISelectStudentOrGroupDialogVM, IDisposable
{
    private ICommand? _startNewAssessmentCommand;
    private ICommand? _cancelNewAssessmentCommand;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IMessageDialogService _messageDialogService;

    public SelectStudentOrGroupDialogVM(ISelectStudentOrGroupVM selectStudentOrGroupVM, IChooseNewStudentOrGroupVM chooseNewStudentOrGroupVM, ICreateOrEditGroupVM createOrEditGroupVM, ICreateOrEditStudentVM createOrEditStudentVM, IActiveStudentService activeStudentService, IUnitOfWork unitOfWork, IMessageDialogService messageDialogService)
    {
        SelectedStudentOrGroup = selectStudentOrGroupVM;
        ChooseNewStudentOrGroup = chooseNewStudentOrGroupVM;
        CreateOrEditGroup = createOrEditGroupVM;
        CreateOrEditStudent = createOrEditStudentVM;
        _activeStudentService = activeStudentService;
        _unitOfWork = unitOfWork;
        _messageDialogService = messageDialogService;
    }

    public IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; }
    public ICreateOrEditGroupVM CreateOrEditGroup { get; }
    public ICreateOrEditStudentVM CreateOrEditStudent { get; }
    public ISelectStudentOrGroupVM SelectedStudentOrGroup { get; }
    
    /// <summary>
    /// Each command is built on first access, and the same instance is returned after that.
    /// </summary>
    public ICommand CancelNewAssessmentCommand => _cancelNewAssessmentCommand ??= ReactiveCommand.Create(RaiseCloseDialog);

    public ICommand StartNewAssessmentCommand => _startNewAssessmentCommand ??= ReactiveCommand.Create(StartNewAssessment);

    /// <summary>
    /// Starts with a no-op handler, so raising the event with no subscribers does nothing.
    /// </summary>
    public event Action NewAssessmentRequested = () => {};
    
    private void StartNewAssessment()
    {
        // With nothing selected, the command returns at once and the dialog stays open.
        var student = SelectedStudentOrGroup.SelectedItem;
        if (student == null)
        {
            return;
        }

        // A student counts only with a non-null StudentID; the session is marked Solo before the
        // active student is changed to that ID.
        if (student.IsStudent && student.StudentID != null)
        {
            _activeStudentService.CurrentSessionType = SessionTypeEnum.Solo;
            _activeStudentService.ChangeActiveStudent(student.StudentID.Value, true);
        }
        else if (student.IsGroup && student.GroupID != null)
        {
            var groupId = student.GroupID.Value;
            
            // Verify group has students before proceeding
            var studentsInGroup = _unitOfWork.DoReadOnly(db => db.GetStudentsInGroupCount(groupId));
            if (studentsInGroup == 0)
            {
                _messageDialogService.ShowInfoDialog("Golfer group is empty", "Please add users to the golfer group before starting a new session");
                return;
            }
            
            _activeStudentService.CurrentSessionType = SessionTypeEnum.Group;
            _activeStudentService.ChangeActiveStudentGroup(groupId);
        }
        
        // Subscribers are notified before the dialog closes.
        NewAssessmentRequested?.Invoke();
        RaiseCloseDialog();
    }
    
    public void Dispose()
    {
        ((IDisposable)SelectedStudentOrGroup)?.Dispose();
    }
}
