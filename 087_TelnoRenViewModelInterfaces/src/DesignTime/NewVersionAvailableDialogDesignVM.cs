/*
 * Shows the new-version dialog with sample data: a download link, a version name, a changelog and
 * an info message. Each text property stores its value through ViewModelBase.SetValue.
 * DownloadCommand runs Download, which passes NewVersionAvailableUri to Process.Start. OKCommand
 * returns null.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using TelnoRen.Present.Common;
using TelnoRen.Present.Common.Commands;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class NewVersionAvailableDialogDesignVM : ViewModelBase, INewVersionAvailableDialogVM
    {
        string _changelog;
        ICommand _downloadCommand;
        string _downloadText;
        string _friendlyVersionName;
        string _infoText;
        string _newVersionAvailableUri;

        public NewVersionAvailableDialogDesignVM()
        {
            NewVersionAvailableUri = "http://www.downloadsomefiles.com";
            FriendlyVersionName = "4.0";
            Changelog = "new changelog";
            InfoText = "A new version is available.\nPress the link below to download it.";
            // This line runs after FriendlyVersionName is assigned, so DownloadText reads
            // "TelnoRen 4.0". Moved earlier, it would concatenate a null and read "TelnoRen ".
            DownloadText = "TelnoRen " + FriendlyVersionName;
        }

        public string NewVersionAvailableUri
        {
            get { return _newVersionAvailableUri; }
            set { SetValue(ref _newVersionAvailableUri, value); }
        }

        public string FriendlyVersionName
        {
            get { return _friendlyVersionName; }
            set { SetValue(ref _friendlyVersionName, value); }
        }

        public string Changelog
        {
            get { return _changelog; }
            set { SetValue(ref _changelog, value); }
        }

        public string InfoText
        {
            get { return _infoText; }
            set { SetValue(ref _infoText, value); }
        }

        public string DownloadText
        {
            get { return _downloadText; }
            set { SetValue(ref _downloadText, value); }
        }

        public ICommand DownloadCommand
        {
            // Creates the DelegateCommand on the first read and caches it in _downloadCommand.
            // Every later read returns that same instance.
            get { return _downloadCommand ?? (_downloadCommand = new DelegateCommand(Download)); }
        }


        public ICommand OKCommand { get { return null; } }

        public event Action Close;

        /// <summary>
        /// Passes the current value of NewVersionAvailableUri to Process.Start, so a changed URI
        /// takes effect the next time the command runs.
        /// </summary>
        void Download()
        {
            Process.Start(NewVersionAvailableUri);
        }
    }
}
