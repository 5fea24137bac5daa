/*
 * Closes this window when its view model asks it to. Whichever IQuickEmailVM is the DataContext
 * has its CloseDialog event hooked to the window's Close. The hook is removed when the DataContext
 * changes, when the window closes and on Dispose. Bind and Unbind keep at most one bound view
 * model and throw when called out of order.
 */
namespace TelnoRen.Present.GUI.Dialogs
{
    using System;
    using System.Windows;
    using TelnoRen.Present.Common;

    using TelnoRen.ViewModel.Interfaces;

    public partial class QuickEmailDialog : IDisposable
    {
        private IQuickEmailVM _vm;

        public QuickEmailDialog()
        {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
            Closed += (o, args) => Unbind(_vm);
            Bind(DataContext);
        }

        public void Dispose()
        {
            Unbind(_vm);
        }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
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
            _vm = newValue as IQuickEmailVM;

            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
            }
        }

        void Unbind(object oldValue)
        {
            var oldVM = oldValue as IQuickEmailVM;
            // The argument must be the view model now bound. Closed and Dispose pass _vm itself,
            // so after the first Unbind a later one compares null with null and does nothing.
            if (_vm != oldVM)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if (_vm != null)
            {
                _vm.CloseDialog -= VMCloseDialog;
            }

            _vm = null;
        }

        private void VMCloseDialog()
        {
            // Close raises Closed, whose Unbind then removes this handler a second time; removing
            // an absent handler has no effect.
            _vm.CloseDialog -= VMCloseDialog;
            Close();
        }
    }
}
