/*
 * Lets a report wizard step choose the folder that the report is saved to. Init preselects the
 * user's desktop. The Browse command opens a folder picker dialog. Every assignment to
 * SelectedFolder raises SelectedPathChanged with the new path, so the owner can follow the choice.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ookii.Dialogs.Wpf;
using TelnoRen.Common.Commands;

namespace TelnoRen.ViewModel.Wizards.Report
{
    public class ReportWizardStep3VM : WizardStepBaseVM
    {
        public delegate void SelectedPathDelegate(string path);

        private bool _active;
        private DelegateCommand _browseCommand;
        private string _header;
        private string _selectButtonContent;
        private string _selectedFolder;

        public ReportWizardStep3VM()
        {
            Header = "Where would you like to save your report?";
            BrowseButtonContent = "Browse";
        }

        public ICommand BrowseCommand
        {
            // The command is created on first access and cached, so bindings always get the same
            // instance.
            get { return _browseCommand ?? (_browseCommand = new DelegateCommand(Browse)); }
        }

        public string BrowseButtonContent
        {
            get { return _selectButtonContent; }
            set { SetValue(ref _selectButtonContent, value); }
        }

        public string SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                // The event is raised after SetValue on every assignment, whether or not the value
                // actually changed.
                SetValue(ref _selectedFolder, value);

                // Copying the delegate to a local first means an unsubscribe between the null
                // check and the call cannot leave it null.
                var handler = SelectedPathChanged;
                if (handler != null)
                    handler(_selectedFolder);
            }
        }

        public bool Active
        {
            get { return _active; }
            set { SetValue(ref _active, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetValue(ref _header, value); }
        }

        public override void Dispose()
        {
        }

        public void Init()
        {
            SelectedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public event SelectedPathDelegate SelectedPathChanged;

        private void Browse()
        {
            var openFolderDialog = new VistaFolderBrowserDialog();
            // ShowDialog returns a nullable bool, and only true counts as acceptance; if the
            // dialog is cancelled, the current folder is kept.
            var accepted = openFolderDialog.ShowDialog(null);

            if (accepted == true && openFolderDialog.SelectedPath != null)
                SelectedFolder = openFolderDialog.SelectedPath;
        }
    }
}
