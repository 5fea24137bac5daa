/*
 * A window that closes when its embedded license control raises Close, and that answers its view
 * model's request for a license file with a modal open-file picker. It keeps the current data
 * context in _vm whenever that context is an ILicenseDialogVM, subscribing the picker handler when
 * one arrives and unsubscribing from the previous one. Dispose drops that subscription.
 */
using System;
using System.Windows;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.Licensing
{
    public partial class LicenseDialog : IDisposable
    {
        /// <summary>
        /// Holds the data context only while it is an ILicenseDialogVM, and is null otherwise or
        /// after Unbind.
        /// </summary>
        private ILicenseDialogVM _vm;

        public LicenseDialog()
        {
            Log.Present.Debug("LicenseDialog.LicenseDialog(): Creating license dialog");
            InitializeComponent();
            LicenseControl.Close += CloseDialog;

            DataContextChanged += HandleDataContextChanged;
        }

        private void CloseDialog()
        {
            Log.Present.Debug("LicenseDialog.CloseDialog(): Closing license dialog");
            Close();
        }

        #region IDispose pattern

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbinding first clears _vm, so the not-null check in Bind passes. A new context that
            // is not an ILicenseDialogVM leaves nothing bound.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            _vm = newValue as ILicenseDialogVM;
            if (_vm != null)
                _vm.NewScreenVM.ShowSelectLicenseFilePicker += HandleShowLicenseFilePicked;
        }

        private void Unbind(object oldValue)
        {
            var oldVM = oldValue as ILicenseDialogVM;
            // A non-VM old value casts to null, so it matches only when nothing was bound.
            if (_vm != oldVM)
                throw new ArgumentException("vm argument is not same as already bound vm");

            if (_vm != null)
                _vm.NewScreenVM.ShowSelectLicenseFilePicker -= HandleShowLicenseFilePicked;
            _vm = null;
        }

        public void Dispose()
        {
            Unbind(_vm);
        }
        #endregion

        private string HandleShowLicenseFilePicked()
        {
            var dialog = new Ookii.Dialogs.Wpf.VistaOpenFileDialog
                       {
                           Filter = "License Files (*.lic)|*.lic",
                           Multiselect = false,
                           InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                       };
            // Passing this window as owner makes the picker modal to it. Only an explicit true
            // result yields a path.
            bool? result = dialog.ShowDialog(this);
            // The chosen path goes back to the view model; cancelling returns null, which leaves its key unchanged.
            if (result.HasValue && result.Value)
            {
                return dialog.FileName;
            }
            return null;
        }
    }

}
