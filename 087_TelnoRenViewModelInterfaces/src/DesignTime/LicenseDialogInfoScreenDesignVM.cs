/*
 * Fills the license info screen with fixed sample values so the WPF designer can lay out the
 * dialog with all its parts shown at once. The constructor only assigns properties; SetState and
 * HandleLicenseChanged have empty bodies, both commands stay null and neither event is raised, so
 * nothing changes after construction.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class LicenseDialogInfoScreenDesignVM : ILicenseDialogInfoScreenVM
    {
        public LicenseDialogInfoScreenDesignVM()
        {
            LicenseErrorCode = 202;
            LicenseErrorCodeExplanation = "Test error message explanation";
            LicenseType = "Customer";
            LicenseOwner = "Test user";
            LicenseHasNumCameras = 4;
            LicenseHasHighSpeed = true;
            LicenseHasLaunchMonitor = true;
            LicenseHasMotionPlate = true;

            // Both expiry strings are today's date in the current culture's short date format, so
            // the designer text differs from machine to machine.
            LicenseValidExpireDate = DateTime.Now.ToShortDateString();
            LicenseUpdateExpireDate = DateTime.Now.ToShortDateString();
            LicenseLegalVersion = "3.1";
            CurrentVersion = "3.3";

            EvaluationStartupsRemain = "12";
            IsEvaluationLicense = false;

            LicenseVerificationState = "Your license is OK";

            RemoteVerificationActive = true;

            RemoteVerificationState = "Contacting license server";

            // All four indicators are switched on together so the designer shows the OK, progress
            // and warning signs and the remote state text side by side.
            ShowRemoteStateText = true;
            ShowOkSign = true;
            ShowProgressSign = true;
            ShowWarningSign = true;

            NewVersionDownloadUri = "http://downloads.example/download.exe";

            // SetState has an empty body, so this call leaves State null and changes no other
            // property.
            SetState(LicenseInfoStatesEnum.NoWarning);

            // Remote license secondary information...
            LicenseDaysUntilUpdateExpire = 30;
            LicenseDaysUntilValidExpire = 30;
        }

        public event Action ManageLicense;
        public int LicenseErrorCode { get; set; }
        public string LicenseErrorCodeExplanation { get; set; }
        public string CurrentVersion { get; set; }
        public string LicenseLegalVersion { get; set; }
        public bool IsEvaluationLicense { get; set; }
        public string LicenseType { get; set; }
        public ICommand InstallNewLicenseCommand { get; private set; }
        public ICommand ManageLicenseWebsiteCommand { get; private set; }
        public string LicenseOwner { get; set; }
        public int LicenseHasNumCameras { get; set; }
        public bool LicenseHasHighSpeed { get; set; }
        public bool LicenseHasLaunchMonitor { get; set; }
        public bool LicenseHasMotionPlate { get; set; }
        public string LicenseValidExpireDate { get; set; }
        public string LicenseUpdateExpireDate { get; set; }
        public string EvaluationStartupsRemain { get; set; }
        public string NewVersionDownloadUri { get; set; }
        /// <summary>
        /// Not assigned in the constructor, so it stays false.
        /// </summary>
        public bool IsLicenseValid { get; set; }
        public event Action InstallNewLicense;

        public void HandleLicenseChanged()
        {
            // Do nothing...
        }

        public bool RemoteVerificationActive { get; set; }
        public bool ShowWarningSign { get; set; }
        public bool ShowOkSign { get; set; }
        public bool ShowRemoteStateText { get; set; }
        public bool ShowProgressSign { get; set; }
        public string LicenseVerificationState { get; set; }
        public string RemoteVerificationState { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Day counts are unsigned and cannot go below zero; the constructor sets both to 30.
        /// </summary>
        public uint LicenseDaysUntilUpdateExpire { get; set; }
        public uint LicenseDaysUntilValidExpire { get; set; }

        public void SetState(LicenseInfoStatesEnum state)
        {
        }
    }
}
