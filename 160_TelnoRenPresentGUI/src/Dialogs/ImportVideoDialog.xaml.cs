/*
 * Window that lets the user pick a student for an imported video and can open a second dialog to
 * add a new one. A data context that implements IImportVideoVM is held in _vm. Bind and Unbind are
 * kept in pairs, so the view model's SelectedStudentChanged event is subscribed only while that
 * view model is bound; closing or disposing the window releases it. Callers read SelectedStudent
 * after the window closes, and Cancel is raised first on the cancel path.
 */
namespace TelnoRen.Present.GUI.Dialogs
{
    using System;
    using System.Windows;

    using Model.Interfaces;
    using Present.Common;
    using ViewModel.Interfaces;

    public partial class ImportVideoDialog : DialogWindow, IDisposable
    {
        /// <summary>
        /// The bound view model, or null; Bind requires it to be null, and Unbind requires its
        /// argument to match it.
        /// </summary>
        private IImportVideoVM _vm;

        public ImportVideoDialog()
        {
            InitializeComponent();

            Loaded += ImportVideoDialogLoaded;
            DataContextChanged += HandleDataContextChanged;
            // Unbinding on close drops the event subscription; a later Dispose then calls
            // Unbind(null) with _vm already null, which passes the match check and does nothing.
            Closed += (o, args) => { Unbind(_vm); };
            // Binds any data context already present, since DataContextChanged reports only later
            // changes.
            Bind(DataContext);
        }

        public event Action Cancel;

        public void Dispose()
        {
            Unbind(_vm);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbind must run first, because Bind throws while a view model is still held.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }
            _vm = newValue as IImportVideoVM;
            if (_vm != null)
            {
                // Brings the view model's current selection into view at once, before any change
                // event arrives.
                StudentListBox.ScrollIntoView(_vm.SelectedStudent);
                _vm.SelectedStudentChanged += VMSelectedStudentChanged;
            }
        }

        private void Unbind(object oldValue)
        {
            var vm = oldValue as IImportVideoVM;
            if (_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }
            if (_vm != null)
            {
                _vm.SelectedStudentChanged -= VMSelectedStudentChanged;
            }
            _vm = null;
        }

        public IStudent SelectedStudent { get; private set; }

        private void ImportVideoDialogLoaded(object sender, RoutedEventArgs e)
        {
            NewGolferButton.Click += NewGolferButtonClick;
            SaveButton.Focus();
        }

        private void VMSelectedStudentChanged(IStudent obj)
        {
            StudentListBox.ScrollIntoView(obj);
            // Keeps SelectedStudent in step with the view model until Save overrides it.
            SelectedStudent = obj;
        }

        private void NewGolferButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the dialog in new-student mode with no item, so ShowStudentDialog returns null
            // and its result goes unused; disposing it after it closes unbinds its view model.
            using(var d = new StudentDialog(true, null)
            {
                DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Student,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            })
            {
                d.ShowStudentDialog();
            }
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            // On Save, the list box selection wins over the value last pushed by the view model.
            SelectedStudent = (IStudent) StudentListBox.SelectedItem;
            Close();
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            if (Cancel != null)
            {
                Cancel();
            }
            Close();
        }

    }
}
