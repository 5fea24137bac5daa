/*
 * Runs a please-wait dialog whose view model comes from its DataContext. Binding starts the view
 * model and subscribes to its CloseDialog event. Each DataContext change unbinds the old view
 * model before binding the new one. Closing is always queued on the dispatcher, so the view model
 * may raise CloseDialog from any thread.
 */
using System;
using System.Windows;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.MyDialogs
{
    public partial class ExportImportPleaseWaitDialog : DialogWindow, IDisposable
    {

        private TelnoRen.ViewModel.Interfaces.IExportImportPleaseWaitVM _vm;

        public ExportImportPleaseWaitDialog()
        {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
            
            // Binds any DataContext set during InitializeComponent, because that change happened
            // before the handler was attached.
            Bind(DataContext);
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
            _vm = newValue as TelnoRen.ViewModel.Interfaces.IExportImportPleaseWaitVM;
            if (_vm != null)
            {
                _vm.Start();
                _vm.CloseDialog += DClose;
            }
        }
        private void Unbind(object oldValue)
        {
            var castOldVM = oldValue as TelnoRen.ViewModel.Interfaces.IExportImportPleaseWaitVM;
            if (_vm != castOldVM)
            {
                throw new ArgumentException("vm argument is not same as already bound vm"); // Dat leaky abstraction!
            }

            if (_vm != null)
            {
                _vm.CloseDialog -= DClose;
            }

            _vm = null;
        }

        public void DClose()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(Close));
        }

        public void Dispose()
        {
            // Passing the field itself always passes Unbind's match check, so this only drops the
            // CloseDialog subscription and clears the field.
            Unbind(_vm);
        }
    }
}
