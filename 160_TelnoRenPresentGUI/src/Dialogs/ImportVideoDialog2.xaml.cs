/*
 * Lets the user pick a student for the video files being imported, then imports them on a worker
 * thread while a modal please-wait dialog shows progress. The view model's StartImport event
 * triggers VMStartImport, which starts the thread and then blocks in the wait dialog. The worker
 * turns each file into a take and posts progress and the final take list back to the UI thread
 * through the dispatcher. EndImportProcess saves the takes to the database unless the user
 * cancelled, then closes both windows. The volatile _importCancelled flag is the state shared
 * between the two threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TelnoRen.Model.Data;
using TelnoRen.Model.Export;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.State;
using TelnoRen.Present.Dialogs;
using TelnoRen.ViewModel.Library;
using TelnoRen.Model.Interfaces;


namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// This dialog allows the user to assign an owner to imported takes
    /// </summary>
    public partial class ImportVideoDialog2
    {
        #region Private Variables
        private ExportImportPleaseWait _importWaitDialog;
        private ImportVideoVM _vm;
        private volatile bool _importCancelled;
        #endregion

        #region Public Variables

        /// <summary>
        /// Must be set before StartImport fires, because the worker iterates it and the progress
        /// figures divide by its length.
        /// </summary>
        public string[] ImportFilePaths { private get; set; }

        #endregion

        #region Construction

        public ImportVideoDialog2()
        {
            InitializeComponent();
            Loaded += ImportVideoDialog2_Loaded;
        }
        #endregion

        private void ImportVideoDialog2_Loaded(object sender, RoutedEventArgs e)
        {
            NewGolferButton.Click += NewGolferButton_Click;
            // The view model events are hooked only when DataContext is an ImportVideoVM;
            // otherwise the dialog never reacts to the view model.
            _vm = DataContext as ImportVideoVM;
            if (_vm != null)
            {
                StudentListBox.ScrollIntoView(_vm.SelectedStudent);
                _vm.SelectedStudentChanged += VMSelectedStudentChanged;
                _vm.StartImport += VMStartImport;
                _vm.Close += VMClose;
            }               
        }

        void VMSelectedStudentChanged(IStudent obj)
        {
            StudentListBox.ScrollIntoView(obj);
        }

        private static void NewGolferButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg=new StudentDialog(true);

            dlg.ShowStudentDialog();
        }

        private void VMClose()
        {
            Close();
        }

        private void VMStartImport()
        {
            Mouse.SetCursor(Cursors.Wait);
            _importWaitDialog = new ExportImportPleaseWait();
            _importWaitDialog.UpdateMessageTextBox("Importing, please wait. This may take a few minutes.");

            // The thread is started before ShowDialog, which blocks this method until the wait
            // dialog closes.
            var thread = new Thread(StartVideoImporter);
            thread.Start();
            _importWaitDialog.Cancelled += ImportWaitDialogCancelled;
            _importWaitDialog.ShowDialog();

        }

        private void ImportWaitDialogCancelled(object sender)
        {
            // The worker checks this flag before each file, so the file in progress still finishes
            // and the remaining ones are skipped; EndImportProcess then skips the database save.
            _importCancelled = true;
            _importWaitDialog.Close();
            _vm.StartImport -= VMStartImport;
        }

        private void StartVideoImporter(object obj)
        {
            var takes = new List<ITake>();
            var session = new Session();

            int count = 0;
            foreach (var importFile in ImportFilePaths) // for each video file
            {

                if (_importCancelled)
                    continue;

                if (importFile == null)
                    continue;

                count++;
                // Copies count so that each posted lambda shows its own number, not the value
                // count holds by the time the dispatcher runs it.
                int myCount = count;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => UpdateImportProgress(myCount)));
                var fileInfo = new FileInfo(importFile);
                if (fileInfo.Directory == null)
                    continue;
                takes.Add(TakeImporter.ImportTakeWithoutHardwareData(importFile, TakeTypeEnum.CAPTURE,
                                    (Student)_vm.SelectedStudent, session));

            }

            // Posted even after cancellation, so the dialogs still close and the flag is reset on
            // the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => EndImportProcess(takes)));

        }

        private void UpdateImportProgress(int myCount)
        {
            _importWaitDialog.UpdateMessageTextBox("Importing video: " + myCount + " of " + ImportFilePaths.Length);
            // For example, the second of four files shows "2 of 4" and 50; the last file disables
            // Cancel and switches the message to the save phase.
            _importWaitDialog.SetProgress(myCount * 100.0 / ImportFilePaths.Length);
            if (myCount >= ImportFilePaths.Length)
            {
                _importWaitDialog.DisableCancel();
                _importWaitDialog.UpdateMessageTextBox("Saving to database, please wait");
            }   
        }

        private void EndImportProcess(IEnumerable<ITake> takes)
        {
            if (!_importCancelled)
            {
                _importWaitDialog.SetProgressIndeterminate(false);
                Mouse.SetCursor(Cursors.Wait);

                foreach (var t in takes)
                {
                    DataModel.Instance.Persistence.Database.Repository.ImportTakeToDatabase(
                        StateModel.Instance.Workspace.ActiveInstructor,(Take) t);
                }

            }
            _importCancelled = false;
            Close();
            _importWaitDialog.Close();
            _vm.StartImport -= VMStartImport;
        }

    }
}
