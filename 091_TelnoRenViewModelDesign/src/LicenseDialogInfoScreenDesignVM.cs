/*
 * Sample licence-information screen for the designer. The constructor fills every field the screen
 * shows with fixed values, formatting the expiry dates from today through the localisation
 * service. SetState and HandleLicenseChanged do nothing, so State keeps its default and
 * StateChanged does not fire from this class.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TelnoRen.Model.Interfaces.Interaction;
using TelnoRen.Licensing;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class LicenseDialogInfoScreenDesignVM : ILicenseDialogInfoScreenVM
{
    public int LicenseErrorCode { get; set;}
    public string LicenseErrorCodeExplanation { get; set;}
    public string CurrentVersion { get; set;}
    public string LicenseLegalVersion { get;set;}
    public bool IsEvaluationLicense { get;set;}
    public string LicenseType { get;set;}
    public string LicenseOwner { get;set;}
    /// <summary>
    /// Sample value shown as-is.
    /// </summary>
    public string LicenseReferenceId { get; set; } = "AXJKLU";
    public string LicenseName { get;set;}
    public bool IsLicenseNameVisible { get;set;}
    public int LicenseHasNumCameras { get;set;}
    /// <summary>
    /// Get-only, so only the constructor can set it.
    /// </summary>
    public bool LicenseHasLaunchMonitor { get;}
    public bool LicenseHasSensorPlate { get;set;}
    public string LicenseValidExpireDate { get;set;}
    public string LicenseUpdateExpireDate { get;set;}
    public string NewVersionDownloadUri { get;set;}
    public bool IsLicenseValid { get;set;}
    public void HandleLicenseChanged ()
    {
    }

    /// <summary>
    /// Set together with the OK and progress signs, so all three indicators show at once in the
    /// designer.
    /// </summary>
    public bool ShowWarningSign { get; }
    public bool ShowOkSign { get; }
    public bool ShowRemoteStateText { get; set; }
    public bool ShowInformationForSupport { get; set; }
    public bool ShowProgressSign { get; }
    public string LicenseVerificationState { get; set; }
    public string RemoteVerificationState { get; set; }
    public uint LicenseDaysUntilUpdateExpire { get;set;}
    public uint LicenseDaysUntilValidExpire { get;set;}
    /// <summary>
    /// The constructor assigns the same text again; a get-only auto-property may be set in both
    /// places.
    /// </summary>
    public string ValidForVersionsText { get; } = "Valid for versions up to 3.1.";
    public string LicenseSupportedProducts { get; } = "MotionCatalyst, TelnoRen";
    /// <summary>
    /// Set in the constructor, where it takes precedence over LicenseSupportedProducts for the
    /// product name.
    /// </summary>
    public string ProductName { get; }

    public bool IsTelnoRen { get; set; }

    /// <summary>
    /// No setter and SetState does nothing, so this stays at the enum default.
    /// </summary>
    public LicenseInfoStatesEnum              State { get; }

    public LicenseDialogInfoScreenDesignVM()
    {
        ProductName = "Motion Catalyst";
        LicenseErrorCode = 202;
        LicenseErrorCodeExplanation = "Test error message explanation";
        LicenseType = "Customer";
        LicenseOwner = "Test user";
        LicenseHasNumCameras = 4;
        LicenseHasLaunchMonitor = true;
        LicenseHasSensorPlate = true;
        // Formatting goes through the localisation service, so the date follows its format rather
        // than a fixed pattern.
        LicenseValidExpireDate = TelnoRen.Model.Interfaces.Platform.Loc.Service.FormatDate(DateTime.Now);
        LicenseUpdateExpireDate = TelnoRen.Model.Interfaces.Platform.Loc.Service.FormatDate(DateTime.Now);
        LicenseName = "License Name";
        IsLicenseNameVisible = true;
        // A licence for 3.1 with the software at 3.3 pairs with the version text and
        // IllegalVersionErrorText to show the out-of-range case.
        LicenseLegalVersion = "3.1";
        CurrentVersion = "3.3";
        ValidForVersionsText = "Valid for versions up to 3.1.";
        IsEvaluationLicense = false;
        LicenseVerificationState = "Your license is OK";
        RemoteVerificationState = "Contacting license server";
        ShowRemoteStateText = true;
        // All three sign flags are true, so every status icon is visible at once.
        ShowOkSign = true;
        ShowProgressSign = true;
        ShowWarningSign = true;
        NewVersionDownloadUri = "http://downloads.example/download.exe";
        ProductNotSupportedErrorText = "The entered license is for TheOneYouHave and is not compatible with TheOneInstalled";
        IllegalVersionErrorText = "The entered license is valid for versions up to VerYouHave, software version is TheOneInstalled. Please purchase a software update subscription or install an older version.";
        // Both counters are 30 days, giving the same remaining period for validity and updates.
        LicenseDaysUntilValidExpire = 30;
        LicenseDaysUntilUpdateExpire = 30;
    }
    public void SetState (LicenseInfoStatesEnum state)
    {
    }

    public string ProductNotSupportedErrorText { get; set; }
    public string IllegalVersionErrorText { get; set; }
    public event Action<LicenseInfoStatesEnum> StateChanged;
    public SmartTime? SmartTime { get; }
}
