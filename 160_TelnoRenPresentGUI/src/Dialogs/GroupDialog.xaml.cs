/*
 * A WPF dialog that attaches to whatever group view model its DataContext holds, tells it whether
 * the group is new and, for an existing group, which group to show, and closes when that view
 * model raises CloseDialog. Binding and unbinding are paired: a DataContext change unbinds the old
 * value and then binds the new one, while closing or disposing unbinds the current one. Only one
 * view model is bound at a time.
 */
using System;
using TelnoRen.Present.Common;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// a dialog to add a new Group or modify/view an existing one
    /// </summary>
    public partial class GroupDialog : DialogWindow, IDisposable
    {
        private readonly IStudentGroupVM _group;
        private readonly bool _newGroup;
        private IGroupDialogVM _vm;
        
        /// <summary>
        /// the ctor
        /// </summary>
        /// <param name="newGroup">indicates whether the group is new or changed</param>
        /// <param name="item">an iStudentGroup</param>
        public GroupDialog(bool newGroup, IStudentGroupVM item)
        {
            InitializeComponent();
            this.Loaded += GroupDialogLoaded;
            _newGroup = newGroup;
            if (item != null)
            {
                _group = item;
            }

            this.DataContextChanged += HandleDataContextChanged;

            this.Closed += (o, args) =>
            {
                Unbind(_vm);
            };

            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            // Binding again without unbinding first throws.
            if (_vm != null) throw new ArgumentException("_vm is not null");

            _vm = newValue as IGroupDialogVM;
            if(_vm != null)
            {
                _vm.NewGroup = _newGroup;
                // A new group leaves ActiveGroup untouched, so a null item only matters for an
                // existing group.
                if (!_newGroup)
                    _vm.ActiveGroup = _group;
                _vm.CloseDialog += VMCloseDialog;
            }
        }

        private void Unbind(object oldValue)
        {
            var oldVM = oldValue as IGroupDialogVM;

            // A null or non-view-model argument matches only when nothing is bound.
            if (_vm != oldVM)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if (_vm != null)
            {
                _vm.CloseDialog -= VMCloseDialog;
            }
            // Clearing the field lets a later Bind succeed and makes a second Unbind(_vm), such as
            // Close followed by Dispose, harmless.
            _vm = null;
        }

        public void Dispose()
        {
            this.Unbind(_vm);
        }

        private void GroupDialogLoaded(object sender, RoutedEventArgs e)
        {
            this.GroupNameTextBox.Focus();
        }

        private void VMCloseDialog()
        {
            this.Close();
        }

    }
}
