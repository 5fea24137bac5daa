/*
 * Opens a folder picker when the bound export view model raises its start-export action, then
 * passes the chosen path back to that view model. DataContext changes unbind the old view model
 * and bind the new one, and binding subscribes to the action. The export runs fire-and-forget, and
 * its failures are only logged. At most one view model is bound at a time, held in the single
 * field the handlers share.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MelraLin.WpfFramework.Managers;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using Ookii.Dialogs.Wpf;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class ExportDataUserControl : IBindUserControl<IExportDataDialogVM>
    {
        #region Members

        private IExportDataDialogVM _viewModel;

        #endregion

        private void VMStartExport()
        {
            // Not awaited: cancellation is logged as info and every other exception as an error,
            // so no failure reaches the caller.
            StartExportAsync().ForgetAsync(e =>
            {
                switch (e)
                {
                    case OperationCanceledException:
                        Log.Present.Info($"Export cancelled: {e.Message}");
                        break;
                    default:
                        Log.Present.Error(e, "Choosing the export folder or starting the export failed");
                        break;
                }
            }); // Fire and forget
        }

        private async Task StartExportAsync()
        {
            // Captures the current view model so that, after the modal dialog returns, the code
            // can detect whether a DataContext change swapped it out in the meantime.
            var vm = _viewModel;
            if (vm is null) return;

            var ookiiDialog = new VistaFolderBrowserDialog();
            var result = ookiiDialog.ShowDialog(Window.GetWindow(this));
            // Exports only if the user confirmed, the path is non-empty and the captured view
            // model is still the bound one; otherwise the result is dropped.
            if (result == true && !string.IsNullOrEmpty(ookiiDialog.SelectedPath) && ReferenceEquals(_viewModel, vm))
            {
                await vm.HandleExport(ookiiDialog.SelectedPath);
            }
        }

        #region Constructor

        public ExportDataUserControl()
        {
            InitializeComponent();
            
            // Handle initial DataContext if it was set before constructor completed
            if (DataContext is IExportDataDialogVM vm)
            {
                Bind(vm);
            }

            DataContextChanged += HandleDataContextChanged;
        }
        
        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbind must run before Bind, because Bind throws while a view model is still held.
            if (e.OldValue is IExportDataDialogVM oldVm)
            {
                Unbind(oldVm);
            }

            if (e.NewValue is IExportDataDialogVM newVm)
            {
                Bind(newVm);
            }
        }

        /// <summary>
        /// Throws if a view model is already bound, even the same one; binding null only clears the
        /// field and subscribes nothing.
        /// </summary>
        public void Bind(IExportDataDialogVM viewModel)
        {
            if (_viewModel != null) throw new ArgumentException($"{nameof(_viewModel)} is not null");

            _viewModel = viewModel;

            if (_viewModel is not null)
            {
                _viewModel.StartExportAction += VMStartExport;
            }
        }

        /// <summary>
        /// Throws if a different view model is bound; with nothing bound it just leaves the field
        /// null.
        /// </summary>
        public void Unbind(IExportDataDialogVM viewModel)
        {
            if (_viewModel is not null && !ReferenceEquals(_viewModel, viewModel))
                throw new ArgumentException($"{nameof(viewModel)} argument is not same as already bound {nameof(_viewModel)}");

            if (_viewModel is not null)
            {
                _viewModel.StartExportAction -= VMStartExport;
            }

            _viewModel = null;
        }

        #endregion
    }
}
