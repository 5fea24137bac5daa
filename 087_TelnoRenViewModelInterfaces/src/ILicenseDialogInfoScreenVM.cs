using TelnoRen.Licensing;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Information page of the licence dialog: the licence, its owner, features and expiry dates,
    /// the verification state, and the sign (ok, warning, progress) the view shows for it.
    /// StateChanged is raised when State changes.
    /// </summary>
    public interface ILicenseDialogInfoScreenVM
    {
        bool IsTelnoRen { get; }
        int LicenseErrorCode { get; }
        string LicenseErrorCodeExplanation { get; }
        string CurrentVersion { get; }
        string LicenseReferenceId { get; }
        string LicenseLegalVersion { get; }
        string ValidForVersionsText { get; }
        string ProductName { get; }
        string LicenseSupportedProducts { get; }
        bool IsEvaluationLicense { get; }
        string LicenseName { get; }
        bool IsLicenseNameVisible { get; }
        string LicenseType { get; }
        string LicenseOwner { get; }
        int LicenseHasNumCameras { get; }
        bool LicenseHasLaunchMonitor { get; }
        bool LicenseHasSensorPlate { get; }
        string LicenseValidExpireDate { get; }
        string LicenseUpdateExpireDate { get; }
        uint LicenseDaysUntilUpdateExpire { get; }
        uint LicenseDaysUntilValidExpire { get; }
        string NewVersionDownloadUri { get; }
        bool IsLicenseValid { get; }
        SmartTime SmartTime { get; }

        bool ShowWarningSign { get; }
        bool ShowOkSign { get; }
        bool ShowProgressSign { get; }
        bool ShowRemoteStateText { get; }
        bool ShowInformationForSupport { get; }
        string LicenseVerificationState { get; }
        string RemoteVerificationState { get; }
        string ProductNotSupportedErrorText { get; }
        string IllegalVersionErrorText { get; }

        LicenseInfoStatesEnum State { get; }

        event System.Action<LicenseInfoStatesEnum> StateChanged;

        void SetState(LicenseInfoStatesEnum state);

        /// <summary>
        /// Reads the current licence again and updates every property.
        /// </summary>
        void HandleLicenseChanged();
    }
}
