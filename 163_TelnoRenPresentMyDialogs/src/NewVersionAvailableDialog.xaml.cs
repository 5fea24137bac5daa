/*
 * Binds a new-version dialog to the view model found in its DataContext and closes the window when
 * that view model raises CloseDialog. Each DataContext change unbinds the old view model before
 * binding the new one. Both steps throw ArgumentException if the stored field is out of step with
 * the values the event reports.
 */
using System.Windows;
using TelnoRen.ViewModel.Interfaces;
namespace TelnoRen.Present.MyDialogs
{

    public partial class NewVersionAvailableDialog 
    {
        private TelnoRen.ViewModel.Interfaces.INewVersionAvailableDialogVM _vm;

        public NewVersionAvailableDialog()
        {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
        }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            // Bind requires Unbind to have cleared the field first. A value that is not this view
            // model type leaves the field null.
            if (_vm != null)
            {
                throw new System.ArgumentException("_vm is not null");
            }
            _vm = newValue as TelnoRen.ViewModel.Interfaces.INewVersionAvailableDialogVM;
            if (_vm != null)
            {
                _vm.CloseDialog += HandleClose;
            }
        }

        /// <summary>
        /// Close is called directly, so the view model must raise CloseDialog on the UI thread.
        /// </summary>
        private void HandleClose()
        {
            Close();
        }

        private void Unbind(object oldValue)
        {
            var castOldVM = oldValue as INewVersionAvailableDialogVM;
            // An old DataContext that is not this view model type casts to null, so it matches an
            // empty field.
            if (_vm != castOldVM)
            {
                throw new System.ArgumentException("vm argument is not same as already bound vm"); // Dat leaky abstraction!
            }

            if (_vm != null)
            {
                _vm.CloseDialog -= HandleClose;
            }

            _vm = null;
        }

    }
}
