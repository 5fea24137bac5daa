/*
 * Backs the dialog shown when a license validation response reports a newer eligible release. The
 * constructor copies the download page, version string and beta flag from that response into bound
 * properties and builds the header and prompt text from them. Update opens the download page in a
 * browser, closes the dialog and asks the application to exit; Cancel only closes the dialog.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using BrowserHelper = TelnoRen.Utilities.BrowserHelper;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class NewVersionAvailableDialogVM : ViewModelDialogBase, INewVersionAvailableDialogVM
    {
        private readonly IApplicationModel _applicationModel;

        private string _changelog;
        private ICommand _downloadCommand;

        private string _friendlyVersionName;
        private string _downloadText;
        private ICommand _okCommand;
        private string _newVersionAvailableUri;
        private bool _newReleaseIsBeta;

        /// <summary>
        /// Takes the version from Versions.LatestEligible without a null check, so the response has
        /// to contain one.
        /// </summary>
        public NewVersionAvailableDialogVM(Response licenseValidationResponse, IApplicationModel applicationModel)
        {
            ArgumentNullException.ThrowIfNull(licenseValidationResponse);
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));

            var newVersion = licenseValidationResponse.Versions.LatestEligible;
            NewVersionAvailableUri = newVersion.DownloadPageURL;
            FriendlyVersionName = newVersion.Version;
            NewReleaseIsBeta = newVersion.ReleaseType == TelnoRen.Licensing.Core.Api.v2.Types.ReleaseType.Beta;
            // For a beta release with version string "V", this ends in "Version: V (beta)"; other
            // release types leave out the suffix.
            DownloadText = "Click Update to get the latest features and improvements.\n\nVersion: " + FriendlyVersionName + (NewReleaseIsBeta ? " (beta)" : "");

            // A plain auto-property without change notification, so it is set here before any view
            // binds to it.
            DialogHeader = NewReleaseIsBeta ? "A new beta version is available" : "A new version is available";
        }

        public string NewVersionAvailableUri
        {
            get => _newVersionAvailableUri;
            set => SetValue(ref _newVersionAvailableUri, value);
        }

        public string FriendlyVersionName
        {
            get => _friendlyVersionName;
            set => SetValue(ref _friendlyVersionName, value);
        }

        public string Changelog
        {
            get => _changelog;
            set => SetValue(ref _changelog, value);
        }

        public string DownloadText
        {
            get => _downloadText;
            set => SetValue(ref _downloadText, value);
        }

        public string DialogHeader { get; set; }

        public bool NewReleaseIsBeta
        {
            get => _newReleaseIsBeta;
            private set => SetValue(ref _newReleaseIsBeta, value);
        }

        public ICommand UpdateCommand => _downloadCommand ??= new DelegateCommand(Update);
        public ICommand CancelCommand => _okCommand ??= new DelegateCommand(RaiseCloseDialog);

        /// <summary>
        /// Runs in this order: open the page, close the dialog, request exit. If opening the
        /// browser throws, the later two steps are skipped, and the exception is only logged, so
        /// the dialog stays open and the application keeps running.
        /// </summary>
        private void Update()
        {
            try
            {
                BrowserHelper.Browser.TryOpenUrl(NewVersionAvailableUri);
                RaiseCloseDialog();
                _applicationModel.RequestExit(this);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "failed");
            }
        }
    }
}
