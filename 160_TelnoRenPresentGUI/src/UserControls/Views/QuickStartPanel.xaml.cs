/*
 * Lets the user pick swing files and imports them through the view model. The view model raises
 * ShowFileBrowserDialog, which opens a multi-select file dialog. If any chosen file is not a .take
 * file, a dialog asks which student to import into, and cancelling that dialog stops the import.
 * All the chosen files and the student, or null, then go to StartNewImportSession, whose session
 * object backs a modal please-wait dialog.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class QuickStartPanel
    {
        private IQuickStartPanelVM _vm;
        /// <summary>
        /// Set by the student dialog's Cancel event, then read and reset as soon as that dialog's
        /// ShowDialog returns.
        /// </summary>
        private bool _cancelled;

        public QuickStartPanel()
        {
            InitializeComponent();
            DataContextChanged += QuickStartPanelDataContextChanged;
        }

        /// <summary>
        /// The new data context must be an IQuickStartPanelVM or null, because it is cast and, when
        /// set, subscribed to straight away.
        /// </summary>
        private void QuickStartPanelDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = (IQuickStartPanelVM)e.NewValue;
            if (_vm != null)
                _vm.ShowFileBrowserDialog += ShowFileBrowserDialog;
        }

        private void ShowFileBrowserDialog()
        {
            var dialog = new VistaOpenFileDialog
                             {
                                 Filter = ProductGlobals.ImportDialogFilter, 
                                 FilterIndex = 1, 
                                 RestoreDirectory = true, 
                                 Title = "Import swings", 
                                 Multiselect = true
                             };

            // A dialog that is closed or cancelled returns false or null, which ends the method
            // without importing.
            if (dialog.ShowDialog() != true)
                return;

            // Stays null when every selected file has the .take extension.
            IStudent studentToImportTo = null;

            foreach (var fileName in dialog.FileNames)
            {
                var fileInfo = new FileInfo(fileName);

                // The comparison is case-sensitive, so a file ending in .TAKE also takes this
                // branch.
                if (fileInfo.Extension != ".take")
                {
                    using (var dlg = new ImportVideoDialog
                                         {
                                             Owner = Window.GetWindow(this),
                                             DataContext = ViewModelLocator.ViewModel.Library.ImportVideo
                                         })
                    {
                        dlg.Cancel += SelectStudentDialogCancel;
                        dlg.ShowDialog();
                        if (_cancelled)
                        {
                            _cancelled = false;
                            
                            return;
                        }
                        studentToImportTo = dlg.SelectedStudent;
                    }
                    // The student is asked for at most once: the loop stops at the first non-.take
                    // file, and that student applies to the whole import.
                    break;
                }
            }

            // The session and the please-wait dialog are both disposed once the dialog closes.
            using (var exportImportPleaseWaitVM = _vm.StartNewImportSession(dialog.FileNames, studentToImportTo))
            {
                using (var dialogWin = new ExportImportPleaseWaitDialog
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    DataContext = exportImportPleaseWaitVM
                })
                {
                    dialogWin.ShowDialog();
                }
            }
        }

        private void SelectStudentDialogCancel()
        {
            _cancelled = true;
        }
    }
}
