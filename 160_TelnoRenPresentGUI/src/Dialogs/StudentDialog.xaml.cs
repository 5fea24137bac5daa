/*
 * Window for adding or editing a student, driven by an IStudentDialogVM taken from its data
 * context. The constructor records whether the student is new and, when editing, the list item.
 * Bind pushes both into the view model and subscribes to its CloseDialog event, so the view model
 * decides when the window closes. Bind and Unbind are kept in pairs across data context changes,
 * closing and disposal. ShowStudentDialog shows the window modally.
 */
namespace TelnoRen.Present.GUI.Dialogs
{
    using System;
    using System.Windows;
    using Common;
    using ViewModel.Interfaces;
    using Model.Interfaces;

    public partial class StudentDialog : DialogWindow, IDisposable
    {
        private readonly bool _newStudent;
        private readonly IStudentGroupVM _studentOrGroup;
        private IStudentDialogVM _vm;

        public StudentDialog(bool newStudent, IStudentGroupVM item)
        {
            InitializeComponent();

            Loaded += StudentDialogLoaded;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // For a new student the item is ignored and _studentOrGroup stays null, so no active
            // student is set and ShowStudentDialog returns null.
            if (!newStudent)
            {
                _studentOrGroup = item;
            }

            _newStudent = newStudent;

            DataContextChanged += HandleDataContextChanged;
            Closed += (o, args) => { Unbind(_vm); };
            // When DataContext is set in an object initializer, as ImportVideoDialog does, it is
            // still empty here, so the real bind comes through DataContextChanged.
            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }
            _vm = newValue as IStudentDialogVM;
            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
                // NewStudent is written on every bind, so a view model shared between dialogs
                // takes on this dialog's mode.
                _vm.NewStudent = _newStudent;
                if (_studentOrGroup != null)
                {
                    // A group item leaves ActiveStudent unchanged; only a student item is cast to
                    // IStudentVM.
                    if (_studentOrGroup.IsStudent)
                    {
                        _vm.ActiveStudent = ((IStudentVM)_studentOrGroup).Student;
                    }
                }
            }
        }

        private void Unbind(object oldValue)
        {
            var vm = oldValue as IStudentDialogVM;
            if (_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }
            if (_vm != null)
            {
                // Detaching stops a shared view model's CloseDialog from reaching this window
                // after it is unbound.
                _vm.CloseDialog -= VMCloseDialog;
            }
            _vm = null;
        }

        public void Dispose()
        {
            Unbind(_vm);
        }

        private void VMCloseDialog()
        {
            Close();
        }

        private void StudentDialogLoaded(object sender, RoutedEventArgs e)
        {
            FirstNameTextBox.Focus();
        }

        public IStudent ShowStudentDialog()
        {
            ShowDialog();
            // Returns the Student of the item passed in, not one read back from the view model; it
            // returns null if that item is a group.
            return _studentOrGroup == null || !_studentOrGroup.IsStudent ? null : ((IStudentVM)_studentOrGroup).Student;
        }

    }
}
