/*
 * Dialog that lets the user pick a student or group and start a new assessment for it. It holds
 * four child view models for choosing, creating and editing students and groups. Starting sets the
 * session type and the active student or group on the shared service, raises
 * NewAssessmentRequested and closes the dialog. Cancel only closes. Dispose releases the selection
 * view model and the active student service.
 */
using MelraLin.DomainModel.Session;
using MelraLin.WPF.VM;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Dialogs.Users
{
    public class SelectStudentOrGroupDialogVM : ViewModelDialogReactiveBase, ISelectStudentOrGroupDialogVM, IDisposable
    {
        /// <summary>
        /// Starts with an empty handler, so the event is never null.
        /// </summary>
        public event Action NewAssessmentRequested = () => { };

        private ICommand _startNewAssessmentCommand;
        private ICommand _cancelNewAssessmentCommand;
        private readonly IActiveStudentService _activeStudentService;

        public SelectStudentOrGroupDialogVM(
            ISelectStudentOrGroupVM selectStudentOrGroupVM,
            IChooseNewStudentOrGroupVM chooseNewStudentOrGroupVM,
            ICreateOrEditGroupVM createOrEditGroupVM,
            ICreateOrEditStudentVM createOrEditStudentVM,
        IActiveStudentService activeStudentService)
        {
            SelectedStudentOrGroup = selectStudentOrGroupVM;
            ChooseNewStudentOrGroup = chooseNewStudentOrGroupVM;
            CreateOrEditGroup = createOrEditGroupVM;
            CreateOrEditStudent = createOrEditStudentVM;
            _activeStudentService = activeStudentService;
        }

        public IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; }

        public ICreateOrEditGroupVM CreateOrEditGroup { get; }

        public ICreateOrEditStudentVM CreateOrEditStudent { get; }

        public ISelectStudentOrGroupVM SelectedStudentOrGroup { get; }

        public ICommand CancelNewAssessmentCommand => _cancelNewAssessmentCommand ?? (_cancelNewAssessmentCommand = new DelegateCommand(RaiseCloseDialog));

        public ICommand StartNewAssessmentCommand => _startNewAssessmentCommand ?? (_startNewAssessmentCommand = new DelegateCommand(StartNewAssessment));

        private void StartNewAssessment()
        {
            // With nothing selected, the command returns and the dialog stays open.
            IStudentOrGroupVM studentOrGroup = SelectedStudentOrGroup.SelectedItem;
            if (studentOrGroup is null) return;

            // An item with no matching ID changes nothing, but the event is still raised and the
            // dialog still closes.
            if (studentOrGroup.IsStudent && studentOrGroup.StudentID != null)
            {
                _activeStudentService.CurrentSessionType = SessionTypeEnum.Student;
                // The cast unwraps the nullable ID checked above.
                _activeStudentService.ChangeActiveStudent((int)studentOrGroup.StudentID);
            }
            else if (studentOrGroup.IsGroup && studentOrGroup.GroupID != null)
            {
                _activeStudentService.CurrentSessionType = SessionTypeEnum.Group;
                _activeStudentService.ChangeActiveStudentGroup((int)studentOrGroup.GroupID);
            }

            NewAssessmentRequested?.Invoke();
            RaiseCloseDialog();
        }

        /// <summary>
        /// Only the selection view model and the injected active student service are disposed; the
        /// other three child view models are not.
        /// </summary>
        public void Dispose()
        {
            SelectedStudentOrGroup?.Dispose();
            _activeStudentService?.Dispose();
        }
    }
}
