/*
 * A dialog view model that offers two choices: create a student or create a group. Each choice
 * closes the dialog, sends a creation message through the default MvvmLight messenger, and then
 * raises the matching event for direct subscribers. Whether group creation is offered follows a
 * feature-flag stream exposed as SupportCreateGroup. The helper holding that flag is released in
 * Dispose.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Users;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages.Users;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Users
{
    public class ChooseNewStudentOrGroupVM : 
        ViewModelDialogReactiveBase,
        IChooseNewStudentOrGroupVM,
        IDisposable
    {
        public event Action NewStudentViewRequested;
        public event Action NewGroupViewRequested;

        private ICommand _newStudentViewCommand;
        private ICommand _newGroupViewCommand;

        private readonly ObservableAsPropertyHelper<bool> _showCreateGroup;

        public ChooseNewStudentOrGroupVM(IFeatureFlagsModel featureFlagsModel)
        {
            // ToProperty subscribes to the flag stream and raises a change notification for
            // SupportCreateGroup on each emitted value, so a bound view shows or hides the group
            // option as the flag changes.
            _showCreateGroup = featureFlagsModel.Users.GroupsCreation
                .ToProperty(this, vm => vm.SupportCreateGroup);
        }

        public bool SupportCreateGroup => _showCreateGroup.Value;

        /// <summary>
        /// Each command is built on first access and then cached, so every binding shares one
        /// instance.
        /// </summary>
        public ICommand NewStudentViewCommand => _newStudentViewCommand ?? (_newStudentViewCommand = ReactiveCommand.Create(NewStudentView));
        public ICommand NewGroupViewCommand => _newGroupViewCommand ?? (_newGroupViewCommand = ReactiveCommand.Create(NewGroupView));

        private void NewStudentView()
        {
            // The dialog is closed before the message goes out, so whatever the message opens
            // appears after the dialog has gone.
            RaiseCloseDialog();
            Messenger.Default.Send(new CreateOrEditStudentMessage());
            NewStudentViewRequested?.Invoke();
        }

        private void NewGroupView()
        {
            RaiseCloseDialog();
            Messenger.Default.Send(new CreateOrEditGroupMessage());
            NewGroupViewRequested?.Invoke();
        }

        public void Dispose()
        {
            _showCreateGroup?.Dispose();
        }
    }
}
