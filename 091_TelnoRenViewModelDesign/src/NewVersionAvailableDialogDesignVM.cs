/*
 * Design-time view model for the new version dialog. The update address, version name, changelog
 * and download text use backing fields and raise change notifications through ReactiveUI's
 * RaiseAndSetIfChanged. The header, the beta flag and the two commands are plain members. The
 * constructor sets sample values, then builds the download text and the dialog header from the
 * version name and the beta flag, so those two must be assigned first.
 */
using System.Windows.Input;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;
using ReactiveUI;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// ViewModel for the NewVersionAvailableDialog.
    /// </summary>
    public sealed class NewVersionAvailableDialogDesignVM : ViewModelDialogBase, INewVersionAvailableDialogVM
    {
        private string? _changelog;
        private string? _downloadText;
        private string? _friendlyVersionName;
        private string? _newVersionAvailableUri;

        #region Properties
        /// <summary>
        /// Gets or sets the NewVersionAvailableUri.
        /// </summary>
        public string? NewVersionAvailableUri
        {
            get => _newVersionAvailableUri;
            // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when it
            // differs from the current field value.
            set => this.RaiseAndSetIfChanged(ref _newVersionAvailableUri, value);
        }

        public string? FriendlyVersionName
        {
            get => _friendlyVersionName;
            set => this.RaiseAndSetIfChanged(ref _friendlyVersionName, value);
        }

        public string? Changelog
        {
            get
            {
                return _changelog;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _changelog, value);
            }
        }

        public string? DownloadText
        {
            get => _downloadText;
            set => this.RaiseAndSetIfChanged(ref _downloadText, value);
        }

        /// <summary>
        /// Plain auto-property, so unlike the four properties above it raises no change
        /// notification.
        /// </summary>
        public string? DialogHeader { get; set; }

        /// <inheritdoc />
        public bool NewReleaseIsBeta { get; set; }

        #endregion

        public ICommand? UpdateCommand => null;

        public ICommand? CancelCommand => null;


        #region Constructors

        public NewVersionAvailableDialogDesignVM()
        {
            NewVersionAvailableUri = "http://www.downloadsomefiles.com";
            FriendlyVersionName = "4.0";
            Changelog = "new changelog";
            NewReleaseIsBeta = true;

            // With FriendlyVersionName "4.0" and NewReleaseIsBeta true, this gives the fixed
            // sentence, a blank line, then "Version: 4.0 (beta)". Placed above the two assignments
            // it reads, it would give "Version: " with nothing after it, because concatenating a
            // null string adds nothing and the flag would still be false.
            DownloadText = "Click Update to get the latest features and improvements.\n\nVersion: " + FriendlyVersionName + (NewReleaseIsBeta ? " (beta)" : "");

            // Picks the beta wording because NewReleaseIsBeta was set to true a few lines above.
            DialogHeader = (NewReleaseIsBeta ? "A new beta version is available" : "A new version is available");
        }
        #endregion
    }
}
