/*
 * Wraps one student record for display in lists, exposing its contact details and sessions
 * straight from the Student object and adding UI-only state such as selection and session-update
 * progress. Deletion runs through a confirmation message sent on the default messenger. The reply
 * comes back to a callback that removes the student through the persistence repository. If the
 * student is the workspace's active one, the callback sends an error dialog message instead.
 * Refresh re-raises change notifications after the underlying record has been edited in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Common.Commands;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using GalaSoft.MvvmLight.Messaging;

namespace TelnoRen.ViewModel.General
{
    public class StudentVM : ViewModelBase, IStudentVM, IStudentGroupVM
    {
        private readonly StateModel _stateModel;
        private readonly PersistenceModel _persistenceModel;

        private DelegateCommand _deleteStudentCommand;
        private DelegateCommand _editStudentCommand;
        private string _email;
        private bool _isSelected;
        private bool _isUpdatingSessions;
        private string _name;
        private double _updatePercent;

        public StudentVM(StateModel stateModel, PersistenceModel persistenceModel)
            : base()
        {
            _stateModel = stateModel;
            _persistenceModel = persistenceModel;

            // The context menu's delete item gets its own command instance rather than
            // DeleteCommand, but both run DeleteStudent and so both go through the same
            // confirmation.
            var deleteMenuItem = new DelegatedMenuItem("Delete Golfer", false) { Command = new DelegateCommand(DeleteStudent) };
            ContextMenu = new List<DelegatedMenuItem> { deleteMenuItem };
        }

        public override string ToString()
        {
            return FullName;
        }

        public List<DelegatedMenuItem> ContextMenu { get; set; }

        /// <summary>
        /// Assigned after construction; every detail property below reads through it, so they can
        /// only be read once it is set.
        /// </summary>
        public IStudent Student { get; set; }

        public ICommand EditCommand
        {
            get
            {
                return _editStudentCommand ?? (_editStudentCommand = new DelegateCommand(EditStudent));
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return _deleteStudentCommand ?? (_deleteStudentCommand = new DelegateCommand(DeleteStudent));
            }
        }

        public string FullName
        {
            get { return Student.FullName; }
        }

        public string Address
        {
            get { return Student.Address; }
        }

        public string Address2
        {
            get { return Student.Address2; }
        }

        public string Address3
        {
            get { return Student.Address3; }
        }

        public string Phone
        {
            get { return Student.Phone; }
        }

        public string Handicap
        {
            get { return Student.Handicap; }
        }

        public bool IsUpdatingSessions
        {
            get { return _isUpdatingSessions; }
            set
            {
                if (_isUpdatingSessions == value)
                    return;
                SetValue(ref _isUpdatingSessions, value);
            }
        }

        public double UpdatePercent
        {
            get { return _updatePercent; }
            set
            {
                if (_updatePercent == value)
                    return;
                SetValue(ref _updatePercent, value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetValue(ref _isSelected, value);
            }
        }

        /// <summary>
        /// Returns the same value as FullName.
        /// </summary>
        public string Name
        {
            get { return Student.FullName; }
        }

        public string Email
        {
            get { return Student.Email; }
        }

        /// <summary>
        /// Writes straight through to the Student without raising a change notification from this
        /// view model.
        /// </summary>
        public bool IsLinks
        {
            get { return Student.IsLinks; }
            set { Student.IsLinks = value; }
        }

        /// <summary>
        /// Constant true for this class, which implements both IStudentVM and IStudentGroupVM.
        /// </summary>
        public bool IsStudent
        {
            get { return true; }
        }

        public IList<ISession> Sessions
        {
            get { return Student.Sessions; }
        }

        public event Action<IStudent> EditStudentEvent;

        public void EditStudent()
        {
        }

        public void DeleteStudent()
        {
            // Nothing is deleted here: the question dialog message carries DeleteStudentCallback,
            // which later receives the MessageBoxResult of the user's choice, so the outcome
            // arrives through the messenger.
            var action = new NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteStudentCallback);
            var studentDeleteMessage = new TelnoRenQuestionDialogMessage("Delete Golfer?",
                                                                                   "Are you sure you want to delete the selected Golfer?",
                                                                                   MessageBoxButton.YesNo,
                                                                                   action);
            Messenger.Default.Send(studentDeleteMessage);
        }

        private void DeleteStudentCallback(MessageBoxResult result)
        {
            // Only Yes proceeds; No or any other result leaves the student untouched.
            if (result == MessageBoxResult.Yes)
            {
                // Reference comparison against the workspace's active student; the active one is
                // never deleted, and an OK-only error dialog message is sent instead.
                if (Student != _stateModel.Workspace.ActiveStudent)
                {
                    _persistenceModel.Database.Repository.DeleteStudent(Student);
                }
                else
                {
                    var errorMessage = new TelnoRenDialogMessage("Cannot delete active Golfer",
                                                                       "Unable to delete active Golfer",
                                                                       MessageBoxButton.OK,
                                                                       TelnoRenDialogsEnum.ErrorMessage);
                    Messenger.Default.Send(errorMessage);
                }
            }
        }

        /// <summary>
        /// Raises change notifications for the Student-backed display properties so bindings
        /// re-read them after the record is edited in place.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("Name");
            RaisePropertyChanged("Handicap");
            RaisePropertyChanged("Phone");
            RaisePropertyChanged("Address");
            RaisePropertyChanged("Address2");
            RaisePropertyChanged("Address3");
            RaisePropertyChanged("Email");
        }
    }
}
