/*
 * Backs the library window's menu. It opens the selected take in the left or right viewport,
 * deletes golfers, sessions and swings after a confirmation dialog, and builds an export list that
 * is kept in the student media view model. It also checks the trial swing limit and starts imports
 * into a new session. Each command is a lazily created DelegateCommand whose can-execute test
 * reads the current selection on LibraryVM. Confirmations go out through the MVVM Light messenger
 * with a callback, and the callback does the repository delete only on Yes. The constructor
 * subscribes to the workspace's TakeOpened event so the recent-swings menu holds at most the last
 * five takes opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Common;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Common.Commands;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Library
{
    public class LibraryMenuVM : Interfaces.ViewModelBase, ILibraryMenuVM
    {
        /// <summary>
        /// Shared workspace state; it supplies the active student, active session, take stack and
        /// repository that several commands compare against or write to.
        /// </summary>
        StateModel _stateModel;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException before
        /// any field is assigned or the event is subscribed.
        /// </summary>
        public LibraryMenuVM(LibraryVM libraryVM, StateModel state, IStudentMediaVM studentMediaVM, PersistenceModel persistenceModel, LicenseService licenseService, WorkModel workModel)
        {
            if (libraryVM == null) throw new ArgumentNullException("libraryVM");
            if (state == null) throw new ArgumentNullException("state");
            if (studentMediaVM == null) throw new ArgumentNullException("studentMediaVM");
            if (persistenceModel == null) throw new ArgumentNullException("persistenceModel");
            if (licenseService == null) throw new ArgumentNullException("licenseService");
            if (workModel == null) throw new ArgumentNullException("workModel");

            this.LibraryVM = libraryVM;
            _stateModel = state;
            _studentMediaVM = studentMediaVM;
            _persistenceModel = persistenceModel;
            _licenseService = licenseService;
            _workModel = workModel;

            // Both import and export folder paths start at the same special folder, and callers
            // can overwrite them through the public setters.
            LastExportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            LastImportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

            RecentSwings = new System.Collections.ObjectModel.ObservableCollection<DelegatedMenuItem>();

            // From here on, every take the workspace opens, in either viewport, adds an entry to
            // RecentSwings through WorkspaceTakeOpened.
            _stateModel.Workspace.TakeOpened += new TakeLoadDelegate(WorkspaceTakeOpened);
        }

        /// <summary>
        /// The viewport argument is ignored, so opening the same take on the left and then on the
        /// right adds two entries.
        /// </summary>
        private void WorkspaceTakeOpened(ViewPort viewPort, ITake take)
        {
            try
            {
                // The label is the golfer's full name plus the take id. Any exception while
                // building it, such as a take without a session or student, is logged in the catch
                // below instead of reaching the code that raised the event.
                DelegatedMenuItem delMenuItem = new DelegatedMenuItem(take.Session.Student.FullName + " - " + take.id, false);

                // Keeps the list as a sliding window of five. With five entries, opening a sixth
                // take removes index 0 (the oldest) and appends the new one, so the count stays 5.
                // Duplicates are not filtered.
                if (RecentSwings.Count >= 5)
                {
                    RecentSwings.RemoveAt(0);
                    RecentSwings.Add(delMenuItem);
                }
                else
                {
                    RecentSwings.Add(delMenuItem);
                }

                // The assigned value is discarded by the setter, so this only raises
                // PropertyChanged so that bindings re-read the getter.
                if (RecentSwings.Count > 0)
                    this.RecentSwingsEnabled = true;
                else
                    this.RecentSwingsEnabled = false;
            }
            catch (Exception ex)
            {
                Log.VM.Error("Unable to add take to recent swings list.\nTake may be corrupted in some way " + ex.ToString());
            }
        }

        #region Properties

        /// <summary>
        /// Derived from RecentSwings.Count: true once at least one take has been opened. The setter
        /// stores nothing and only raises the change notification.
        /// </summary>
        public bool RecentSwingsEnabled { get {
                if (RecentSwings.Count <= 0)
                    return false;
                return true;
            } set { RaisePropertyChanged("RecentSwingsEnabled"); } 
        }
        /// <summary>
        /// Each entry is a menu item with its display label. Entries are only added or evicted in
        /// WorkspaceTakeOpened.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DelegatedMenuItem> RecentSwings { get; set; } 

        public string LastImportedFolderPath { get; set; }

        public string LastExportedFolderPath { get; set; }

        #endregion

        #region Commands

        DelegateCommand _openLeftCommand;
        public System.Windows.Input.ICommand OpenLeftCommand
        {
            get
            {
                // Created on first access and then reused. The command is enabled only while a
                // take is selected in the library.
                if (_openLeftCommand == null) _openLeftCommand = new DelegateCommand(OpenLeft, IsTakeSelected);
                return _openLeftCommand;
            }
        }

        DelegateCommand _openRightCommand;
        public System.Windows.Input.ICommand OpenRightCommand
        {
            get
            {
                // Same gating as OpenLeftCommand; only the target viewport passed to
                // LibraryVM.OpenTake differs.
                if (_openRightCommand == null) _openRightCommand = new DelegateCommand(OpenRight, IsTakeSelected);
                return _openRightCommand;
            }
        }

        DelegateCommand _closeLibraryCommand;
        public System.Windows.Input.ICommand CloseLibraryCommand
        {
            get
            {
                if (_closeLibraryCommand == null) _closeLibraryCommand = new DelegateCommand(CloseLibrary);
                return _closeLibraryCommand;
            }
        }

        void CloseLibrary()
        {
            // Closing is delegated to LibraryVM, which owns the dialog.
            this.LibraryVM.RequestCloseDialog();
        }

        /// <summary>
        /// Shared can-execute test for both open commands and equivalent to CanDeleteSwing and
        /// CanAddSwingToList.
        /// </summary>
        bool IsTakeSelected()
        {
            if (LibraryVM.SelectedTake != null)
                return true;
            return false;
        }

        void OpenLeft()
        {
            this.LibraryVM.OpenTake(ViewPort.Left, LibraryVM.SelectedTake);
        }

        void OpenRight()
        {
            this.LibraryVM.OpenTake(ViewPort.Right, LibraryVM.SelectedTake);
        }
        #endregion
        #region Library Commands

        DelegateCommand _deleteStudentCommand;
        /// <summary>
        /// Gets the DeleteStudentCommand.
        /// </summary>
        public System.Windows.Input.ICommand DeleteStudentCommand
        {
            get
            {
                if (_deleteStudentCommand == null) _deleteStudentCommand = new DelegateCommand(DeleteStudent, CanDeleteStudent);
                return _deleteStudentCommand;
            }
        }

        DelegateCommand _deleteSessionCommand;
        /// <summary>
        /// Gets the DeleteSessionCommand.
        /// </summary>
        public System.Windows.Input.ICommand DeleteSessionCommand
        {
            get
            {
                if (_deleteSessionCommand == null) _deleteSessionCommand = new DelegateCommand(DeleteSession, CanDeleteSession);
                return _deleteSessionCommand;
            }
        }

        DelegateCommand _deleteSwingCommand;
        /// <summary>
        /// Gets the DeleteSwingCommand.
        /// </summary>
        public System.Windows.Input.ICommand DeleteSwingCommand
        {
            get
            {
                if (_deleteSwingCommand == null) _deleteSwingCommand = new DelegateCommand(DeleteSwing, CanDeleteSwing);
                return _deleteSwingCommand;
            }
        }

        DelegateCommand _openSessionCommand;
        /// <summary>
        /// Gets the OpenSessionCommand.
        /// </summary>
        public System.Windows.Input.ICommand OpenSessionCommand
        {
            get
            {
                if (_openSessionCommand == null) _openSessionCommand = new DelegateCommand(OpenSession, CanOpenSession);
                return _openSessionCommand;
            }
        }

        /// <summary>
        /// Requires the selection to be a StudentVM, not just non-null. DeleteStudentCallback casts
        /// SelectedItem to StudentVM and depends on this test.
        /// </summary>
        bool CanDeleteStudent() { return (LibraryVM.SelectedItem is StudentVM); }
        bool CanDeleteSession() { if (LibraryVM.SelectedSession != null) return true; return false; }
        bool CanDeleteSwing() { if (LibraryVM.SelectedTake != null) return true; return false; }
        
        /// <summary>
        /// Each delete runs in two steps: pause the preview, then ask. The actual delete happens in
        /// the callback only after the user answers Yes.
        /// </summary>
        private void DeleteStudent()
        {
            // Playback is stopped before the question is shown, so the preview does not keep
            // playing media that may be deleted.
            LibraryVM.ExplorerPreviewControl.TogglePlayback(false);
            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> callback = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteStudentCallback);
            TelnoRenQuestionDialogMessage msg = new TelnoRenQuestionDialogMessage("Delete Golfer?", "Are you sure you want to delete the selected Golfer?", MessageBoxButton.YesNo, callback);
            // The question is sent to whatever handler is registered for
            // TelnoRenQuestionDialogMessage, and that handler is responsible for invoking the
            // callback with the user's answer.
            Messenger.Default.Send(msg);
        }

        private void DeleteStudentCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                IStudent student = null;

                // The selection is read when the answer arrives, not when the command ran. The
                // cast relies on CanDeleteStudent having required a StudentVM.
                student = ((StudentVM)LibraryVM.SelectedItem).Student;

                // A reference comparison: the golfer currently active in the workspace is never
                // deleted, and a validation dialog is shown instead.
                if (student != _stateModel.Workspace.ActiveStudent)
                {
                    _persistenceModel.Database.Repository.DeleteStudent(student);
                }
                else
                {
                    TelnoRenDialogMessage dialogMsg = new TelnoRenDialogMessage("Cannot delete active Golfer", "Unable to delete active Golfer", MessageBoxButton.OK, TelnoRenDialogsEnum.Validation, null, null, null);
                    Messenger.Default.Send(dialogMsg);
                }
            }
        }

        private void DeleteSession()
        {
            LibraryVM.ExplorerPreviewControl.TogglePlayback(false);
            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> callback = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteSessionCallback);
            TelnoRenQuestionDialogMessage msg = new TelnoRenQuestionDialogMessage("Delete Session?", "Are you sure you want to delete this session and all its swings?", MessageBoxButton.YesNo, callback);
            Messenger.Default.Send(msg);
        }

        private void DeleteSessionCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                // The same guard as for golfers. The session loaded as active in the workspace is
                // refused, and any other selected session is deleted along with its swings.
                if (LibraryVM.SelectedSession.Session != _stateModel.Workspace.ActiveSession)
                {
                    _persistenceModel.Database.Repository.DeleteSession(LibraryVM.SelectedSession.Session as ISession);
                }
                else
                {
                    TelnoRenDialogMessage dialogMsg = new TelnoRenDialogMessage("Cannot delete active session", "This is the currently active session. It can no be deleted at this time.", MessageBoxButton.OK, TelnoRenDialogsEnum.Validation, null, null, null);
                    Messenger.Default.Send(dialogMsg);
                }
            }
        }

        private void DeleteSwing()
        {
            LibraryVM.ExplorerPreviewControl.TogglePlayback(false);
            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> callback = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteSwingCallback);
            TelnoRenQuestionDialogMessage msg = new TelnoRenQuestionDialogMessage("Delete Swing?", "Are you sure you want to delete this swing?", MessageBoxButton.YesNo, callback);
            Messenger.Default.Send(msg);
        }

        private void DeleteSwingCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                // The take is removed from the repository first. Then the preview source is
                // cleared and the selection reset, so the preview no longer points at the deleted
                // take and the take-gated commands disable.
                _persistenceModel.Database.Repository.DeleteTake(LibraryVM.SelectedTake.Take);
                LibraryVM.MediaElementSource = "";
                LibraryVM.SelectedTake = null;
            }
        }

        bool CanOpenSession() { if (LibraryVM.SelectedSession != null) return true; return false; }
        private void OpenSession()
        {

            // Adds every take of the selected session to the workspace stack. The Contains check
            // skips takes already stacked, so opening the same session twice adds no duplicates.
            if (LibraryVM.SelectedSession.Takes != null && LibraryVM.SelectedSession.Takes.Count() > 0)
            {
                foreach (TakeVM take in LibraryVM.SelectedSession.Takes)
                {
                    if (!_stateModel.Workspace.StackTakes.Contains(take.Take as ITake))
                        _stateModel.Workspace.StackTakes.Add(take.Take as ITake);                    
                }
            }
        }

        #endregion

        #region Adding to Export List

        DelegateCommand _addStudentToListCommand;
        /// <summary>
        /// Gets the AddStudentToListCommand.
        /// </summary>
        public System.Windows.Input.ICommand AddStudentToListCommand
        {
            get
            {
                if (_addStudentToListCommand == null) _addStudentToListCommand = new DelegateCommand(AddStudentToList, CandAddStudentToList);
                return _addStudentToListCommand;
            }
        }

        DelegateCommand _addSessionToListCommand;
        /// <summary>
        /// Gets the AddSessionToListCommand.
        /// </summary>
        public System.Windows.Input.ICommand AddSessionToListCommand
        {
            get
            {
                if (_addSessionToListCommand == null) _addSessionToListCommand = new DelegateCommand(AddSessionToList, CanAddSessionToList);
                return _addSessionToListCommand;
            }
        }

        DelegateCommand _addSwingToListCommand;
        /// <summary>
        /// Gets the AddSwingToListCommand.
        /// </summary>
        public System.Windows.Input.ICommand AddSwingToListCommand
        {
            get
            {
                if (_addSwingToListCommand == null) _addSwingToListCommand = new DelegateCommand(AddSwingToList, CanAddSwingToList);
                return _addSwingToListCommand;
            }
        }

        DelegateCommand _clearListCommand;
        /// <summary>
        /// Gets the ClearListCommand.
        /// </summary>
        public System.Windows.Input.ICommand ClearListCommand
        {
            get
            {
                if (_clearListCommand == null) _clearListCommand = new DelegateCommand(ClearList, CanClearList);
                return _clearListCommand;
            }
        }

        bool CanClearList()
        {
            // Enabled only when the export list exists and holds at least one take.
            // CanSaveToRemovableDevice applies the same rule.
            if (_studentMediaVM.TakesToExport != null && _studentMediaVM.TakesToExport.Count > 0)
                return true;
            return false;
        }

        DelegateCommand _saveToRemoveableDeviceCommand;
        /// <summary>
        /// Gets the SaveToRemoveableDeviceCommand.
        /// </summary>
        public System.Windows.Input.ICommand SaveToRemoveableDeviceCommand
        {
            get
            {
                if (_saveToRemoveableDeviceCommand == null) _saveToRemoveableDeviceCommand = new DelegateCommand(SaveToRemoveableDevice, CanSaveToRemovableDevice);
                return _saveToRemoveableDeviceCommand;
            }
        }

        DelegateCommand _createReportCommand;
        /// <summary>
        /// Gets the CreateReportCommand.
        /// </summary>
        public System.Windows.Input.ICommand CreateReportCommand
        {
            get
            {
                if (_createReportCommand == null) _createReportCommand = new DelegateCommand(CreateReport, CanCreateReport);
                return _createReportCommand;
            }
        }

        DelegateCommand _startExportCommand;
        /// <summary>
        /// Gets the StartExportCommand.
        /// </summary>
        public System.Windows.Input.ICommand StartExportCommand
        {
            get
            {
                if (_startExportCommand == null) _startExportCommand = new DelegateCommand(StartExport, CanStartExport);
                return _startExportCommand;
            }
        }

        /// <summary>
        /// Enables export only while the list has at least one take.
        /// </summary>
        bool CanStartExport()
        {
            if (_studentMediaVM.TakesToExport.Count > 0)
                return true;
            return false;
        }

        public void StartExport()
        {
            // The export itself is done by the student media view model, using its TakesToExport
            // list.
            _studentMediaVM.Export();
        }

        #region Helper Methods

        /// <summary>
        /// Enabled only when the selected golfer has some session with a non-null, non-empty take
        /// list. With sessions holding 0, null and 3 takes, Any finds the third and returns true.
        /// </summary>
        bool CandAddStudentToList() 
        {
            if (LibraryVM.SelectedItem == null)
                return false;

            IStudentGroupVM studentGroup = LibraryVM.SelectedItem;
            return studentGroup.Sessions.Any(session => session.Takes != null && session.Takes.Count > 0);
        }

        void AddStudentToList() 
        {
            IStudentGroupVM studentGroup = LibraryVM.SelectedItem;
            // Flattens all sessions of the selected golfer into one sequence of takes and skips
            // sessions whose Takes is null. Each take is passed to AddTake with -1, as in the
            // other add commands.
            foreach (ITake take in studentGroup.Sessions.Where(session => session.Takes != null).SelectMany(session => session.Takes))
            {
                _studentMediaVM.AddTake(take, -1);
            }
        }

        bool CanAddSessionToList() 
        { 
            if (LibraryVM.SelectedSession != null) 
                return true; 
            return false; 
        }

        void AddSessionToList()
        {
            // A session without a take list adds nothing. An empty list falls through the loop and
            // also adds nothing.
            if (LibraryVM.SelectedSession.Takes == null) return;
            foreach (TakeVM take in LibraryVM.SelectedSession.Takes)
            {
                // The session holds TakeVM wrappers, so the underlying model take is unwrapped
                // before it is queued for export.
                _studentMediaVM.AddTake(take.Take, -1);                
            }
        }

        bool CanAddSwingToList() 
        {
            if (LibraryVM.SelectedTake != null)
                return true; 
            return false; 
        }

        void AddSwingToList() 
        {
            // Relies on CanAddSwingToList having confirmed that a take is selected.
            _studentMediaVM.AddTake(LibraryVM.SelectedTake.Take, -1); 
        }

        void ClearList()
        {
            // Clearing is confirmed through the same messenger question pattern as the deletes,
            // but playback is not paused first.
            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> callback = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(string.Empty, ClearListCallback);
            TelnoRenQuestionDialogMessage msg = new TelnoRenQuestionDialogMessage("Clear Export List?", "Are you sure you want to clear the export list?", MessageBoxButton.YesNo, callback);
            Messenger.Default.Send(msg);
        }

        private void ClearListCallback(MessageBoxResult result)
        {
            // On any answer other than Yes the list is left untouched.
            if (result == MessageBoxResult.Yes)
                _studentMediaVM.TakesToExport.Clear();
        }

        bool CanSaveToRemovableDevice()
        {
            if (_studentMediaVM.TakesToExport != null && _studentMediaVM.TakesToExport.Count > 0)
                return true;
            return false;
        }

        void SaveToRemoveableDevice()
        {
            // Saving to removable media is handled entirely by the student media view model's
            // ExportToExternalMedia.
            _studentMediaVM.ExportToExternalMedia();
        }

        bool CanCreateReport()
        {
            return false;
        }

        void CreateReport()
        {
        }

        #endregion

        #endregion

        #region User Guide

        DelegateCommand _userGuideCommand;
        public System.Windows.Input.ICommand UserGuideCommand
        {
            get
            {
                if (_userGuideCommand == null) _userGuideCommand = new DelegateCommand(UserGuide);
                return _userGuideCommand;
            }
        }

        #endregion

        #region Member variables

        IStudentMediaVM _studentMediaVM;
        PersistenceModel _persistenceModel;
        LicenseService _licenseService;
        WorkModel _workModel;

        #endregion

        #region Properties

        public ILibraryVM LibraryVM { get; private set; }

        #endregion

        /// <summary>
        /// Any license type other than Trial allows the import regardless of count. For a trial,
        /// the stored take count plus the incoming number must not exceed 15: with 12 stored,
        /// importing 3 gives 15 and is allowed, while importing 4 gives 16 and is refused.
        /// </summary>
        public bool LicenseAllowsImportOfSwings(int num)
        {
            if (_licenseService.LicenseInformation.Type != LicenseType.Trial) return true;

            return _persistenceModel.Database.Repository.GetTakesCount() + num <= 15;
        }

        void UserGuide()
        {
        }

        /// <summary>
        /// Builds an import worker for the given files and wraps it in a please-wait view model for
        /// the caller to display.
        /// </summary>
        public IExportImportPleaseWaitVM StartNewImportSession(IEnumerable<String> importFilePaths, IStudent student)
        {
            
            ISession newSession = null;
            // A new session is created for the student only when a student is given. Otherwise the
            // worker receives a null session along with the null student.
            if (student!=null)
                newSession = _stateModel.Workspace.Repository.CreateSessionForStudent(student);

            // The worker gets the persistence model, the workspace's active instructor, the
            // student, the new session and the file paths. This method does not run it.
            DatabaseTools.DatabaseImportWorker importWorker = new DatabaseTools.DatabaseImportWorker(_persistenceModel, _stateModel.Workspace.ActiveInstructor, student, newSession, importFilePaths);
            return new Analysis.ImportPleaseWaitVM(importWorker);

        }
    }
}
