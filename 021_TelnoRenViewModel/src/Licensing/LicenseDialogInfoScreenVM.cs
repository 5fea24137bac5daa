/*
 * Shows the current license in a dialog as bindable ReactiveUI properties, and refreshes them when
 * the license service reports a changed license, a remote server check, or an invalid
 * verification. HandleLicenseChanged takes a lock and reads the service's remote-check response
 * and local license. It then runs update steps in a fixed order that fill in texts, dates, the
 * error code and the sign symbol, and finally sets State, which raises StateChanged when the state
 * differs. Remote-check events refresh only the verification texts and the sign symbol. Hardware
 * feature flags come from the product model through observable property helpers. Dispose marks the
 * object disposed, so later handler calls return early, releases the helpers and unsubscribes from
 * LicenseChanged and RemoteVerificationChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v2.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using ResponseLicense = TelnoRen.Licensing.Core.Api.v2.Dto.ResponseLicense;
using ResponseOwner = TelnoRen.Licensing.Core.Api.v2.Dto.ResponseOwner;
using ResponseVersions = TelnoRen.Licensing.Core.Api.v2.Dto.ResponseVersions;

namespace TelnoRen.ViewModel.Licensing;

public sealed class LicenseDialogInfoScreenVM : ReactiveObject,
    ILicenseDialogInfoScreenVM, System.IDisposable
{
    private readonly ILicenseService _licenseService;
    private string _currentVersion;
    private bool _isEvaluationLicense;
    private bool _isLicenseValid;
    private int _licenseErrorCode;
    private string _licenseErrorCodeExplanation;
    private string _licenseLegalVersion;
    private string _licenseOwner;
    private string _licenseType;
    private string _licenseName;
    private bool _isLicenseNameVisible;
    private string _licenseUpdateExpireDate;
    private string _licenseValidExpireDate;
    private string _remoteVerificationState;
    private string _licenseVerificationState;
    private string _productNotSupportedErrorText;
    private string _productName;
    /// <summary>
    /// Backing helpers for the three hardware feature properties; each mirrors an observable from
    /// the product model and is disposed in Dispose.
    /// </summary>
    private readonly ObservableAsPropertyHelper<int> _licenseHasNumCamerasProp;
    private readonly ObservableAsPropertyHelper<bool> _licenseHasSensorPlateProp;
    private readonly ObservableAsPropertyHelper<bool> _licenseHasLaunchMonitorProp;
    /// <summary>
    /// Set by Dispose; both lock-taking handlers check it after acquiring _syncRoot and skip all
    /// work once it is true.
    /// </summary>
    private bool _isDisposed;
    private bool _showRemoteStateText;
    private uint _licenseDaysUntilValidExpire;
    private uint _licenseDaysUntilUpdateExpire;
    private string _newVersionDownloadUri;
    private LicenseDialogSignSymbol _dialogSignSymbol;
    private LicenseInfoStatesEnum _state;
    /// <summary>
    /// Nullable because it comes from the license inside the remote response, which may be absent;
    /// ValidForVersionsText treats null like any non-Internal owner.
    /// </summary>
    private OwnerType? _ownerType;
    private string _licenseSupportedProducts;
    private bool _isTelnoRen;
    private string _illegalVersionErrorText;
    private bool _showInformationForSupport;
    private string _referenceId;
    /// <summary>
    /// Raised from the State setter only when the assigned value differs from the previous one, and
    /// it carries the new state.
    /// </summary>
    public event System.Action<LicenseInfoStatesEnum> StateChanged;
    /// <summary>
    /// Keeps the two handlers that rebuild properties from the service from interleaving; each
    /// waits at most five seconds for it.
    /// </summary>
    readonly System.Threading.Lock _syncRoot = new();

    public LicenseDialogInfoScreenVM(
        ILicenseService licenseService,
        ILicensedProductModel productModel)
    {
        _licenseService = licenseService ?? throw new System.ArgumentNullException(nameof(licenseService));

        // These handlers run on the service's events; Dispose removes the first two again.
        _licenseService.LicenseChanged += HandleLicenseChanged;
        _licenseService.RemoteVerificationChanged += HandleRemoteVerificationChanged;
        _licenseService.LicenseVerificationChanged += LicenseServiceOnLicenseVerificationChanged;
        // Fills all properties once at construction, so the dialog shows the current licence
        // before any event fires. This runs before IsTelnoRen is set, so any
        // product-not-supported text produced here uses IsTelnoRen as false.
        HandleLicenseChanged();


        // This is an equality test on ProductType, so a product type that combines several values
        // does not count as a match.
        IsTelnoRen = productModel.ProductType == MotionCatalystLicense.LicenseProducts.TelnoRen;
        IObservableProperty<int> numVideoCameras = productModel.Features.Hardware.NumberOfVideoCameras;
        // initialValue lets LicenseHasNumCameras return the current count before the observable
        // emits; later emissions raise PropertyChanged for LicenseHasNumCameras through
        // ReactiveUI.
        _licenseHasNumCamerasProp =
            numVideoCameras.ToProperty(this, vm => vm.LicenseHasNumCameras, initialValue: numVideoCameras.Value);

        IObservableProperty<bool> areSensorPlatesSupported = productModel.Features.Hardware.AreSensorPlatesSupported;
        _licenseHasSensorPlateProp =
            areSensorPlatesSupported.ToProperty(this, vm => vm.LicenseHasSensorPlate,
                initialValue: areSensorPlatesSupported.Value);

        IObservableProperty<bool> areLaunchMonitorsSupported = productModel.Features.LaunchMonitors.AreSupported;
        _licenseHasLaunchMonitorProp =
            areLaunchMonitorsSupported.ToProperty(this, vm => vm.LicenseHasLaunchMonitor,
                initialValue: areLaunchMonitorsSupported.Value);
    }

    /// <summary>
    /// Reacts only to LicenseInvalid; every other status leaves the properties unchanged. It sets a
    /// fixed explanation with code 0, hides the support information and moves to
    /// WarnInvalidLicense, which raises StateChanged when the state differs.
    /// </summary>
    private void LicenseServiceOnLicenseVerificationChanged(LicenseVerification licenseVerification)
    {
        if (licenseVerification.Status == LicenseStatus.LicenseInvalid)
        {
            LicenseErrorCodeExplanation = "Invalid license";
            LicenseErrorCode = 0;
            ShowInformationForSupport = false;
            SetState(LicenseInfoStatesEnum.WarnInvalidLicense);
        }
    }

    /// <summary>
    /// A second call returns at once. The finally sets the flag even if disposing a helper or
    /// unsubscribing throws, so the handlers still stop updating.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _licenseHasNumCamerasProp?.Dispose();
            _licenseHasSensorPlateProp?.Dispose();
            _licenseHasLaunchMonitorProp?.Dispose();
            _licenseService.LicenseChanged -= HandleLicenseChanged;
            _licenseService.RemoteVerificationChanged -= HandleRemoteVerificationChanged;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void HandleRemoteVerificationChanged(TelnoRen.Licensing.Core.Api.v2.Dto.Response response1)
    {
        // The timeout is thrown outside the try, so it reaches whoever raised the event instead of
        // being logged here.
        if (!_syncRoot.TryEnter(System.TimeSpan.FromSeconds(5)))
        {
            throw new System.TimeoutException("Concurrency dead-lock. Timed out waiting for lock.");
        }

        try
        {
            // Returning inside the try still releases the lock through the finally.
            if (_isDisposed) return;


            UpdateRemoteVerificationInfo();
        }
        finally
        {
            _syncRoot.Exit();
        }
    }

    /// <summary>
    /// Chooses the product name that UpdateLicenseExpiration passes into the wrong-product message.
    /// </summary>
    public bool IsTelnoRen
    {
        get => _isTelnoRen;
        set => this.RaiseAndSetIfChanged(ref _isTelnoRen, value);
    }

    /// <summary>
    /// Sets the sign symbol and both verification texts from the service's
    /// IsRemoteVerificationActive and RemoteVerificationState, together with the cached
    /// IsLicenseValid. Any exception, including the NotSupportedException below, is logged and
    /// swallowed, which can leave the properties partly updated.
    /// </summary>
    private void UpdateRemoteVerificationInfo()
    {
        try
        {
            // While a server check runs, the progress symbol and "contacting" text take over and
            // the state becomes WaitingState. The result-based texts below are applied on a later call,
            // once the check has finished.
            if (_licenseService.IsRemoteVerificationActive)
            {
                SetState(LicenseInfoStatesEnum.WaitingState);
                LicenseVerificationState = "Verifying license...";
                DialogSignSymbol = LicenseDialogSignSymbol.RemoteCheckProgressIndicator;
                // During the check the remote text is always shown, whatever the previous result
                // was.
                ShowRemoteStateText = true;
                RemoteVerificationState = "Contacting license server...";
                return;
            }

            // IsLicenseValid is the value cached by the last HandleLicenseChanged; the service is
            // not queried again here.
            if (IsLicenseValid)
            {
                DialogSignSymbol = LicenseDialogSignSymbol.LicenseOk;
                // The trial check asks the service directly, separately from IsEvaluationLicense,
                // which comes from the remote response.
                LicenseVerificationState = _licenseService.IsTrial() ? "Running trial license." : "Your license is OK.";
            }
            else
            {
                DialogSignSymbol = LicenseDialogSignSymbol.LicenseWarning;
                LicenseVerificationState = "There is a problem with your license.";
            }

            switch (_licenseService.RemoteVerificationState)
            {
                // A stored (not fresh) response once the check is no longer active is reported
                // the same way as no response.
                case RemoteVerificationStateEnum.UsingStoredResponse:
                    ShowRemoteStateText = true;
                    RemoteVerificationState = $"No response from license server";
                    break;
                case RemoteVerificationStateEnum.NoResponse:
                    ShowRemoteStateText = true;
                    RemoteVerificationState = $"No response from license server";
                    break;
                // A fresh response hides the remote text, but the text is still set, so it is
                // ready if the text is shown again.
                case RemoteVerificationStateEnum.ReceivedResponse:
                    ShowRemoteStateText = false;
                    RemoteVerificationState = $"Received response from license server";
                    break;
                default:
                    // An enum value not listed above ends up here, and the catch below logs it.
                    throw new System.NotSupportedException(_licenseService.RemoteVerificationState.ToString());
            }
        }
        catch (System.Exception ex)
        {
            Log.VM.Error(ex, "Error updating VM.");
        }
    }

    /// <summary>
    /// Private. Besides its own change, the setter raises PropertyChanged for the three Show*Sign
    /// properties on every assignment, so bindings to those derived flags re-read them.
    /// </summary>
    LicenseDialogSignSymbol DialogSignSymbol
    {
        get => _dialogSignSymbol;
        set
        {
            this.RaiseAndSetIfChanged(ref _dialogSignSymbol, value);
            this.RaisePropertyChanged(nameof(ShowOkSign));
            this.RaisePropertyChanged(nameof(ShowWarningSign));
            this.RaisePropertyChanged(nameof(ShowProgressSign));
        }
    }


    public int LicenseErrorCode
    {
        get => _licenseErrorCode;
        set => this.RaiseAndSetIfChanged(ref _licenseErrorCode, value);
    }

    public string LicenseErrorCodeExplanation
    {
        get => _licenseErrorCodeExplanation;
        set => this.RaiseAndSetIfChanged(ref _licenseErrorCodeExplanation, value);
    }

    public string CurrentVersion
    {
        get => _currentVersion;
        set => this.RaiseAndSetIfChanged(ref _currentVersion, value);
    }


    public string LicenseReferenceId
    {
        get => _referenceId;
        set => this.RaiseAndSetIfChanged(ref _referenceId, value);
    }
    /// <summary>
    /// The setter also notifies ValidForVersionsText, because that text formats this value.
    /// </summary>
    public string LicenseLegalVersion
    {
        get => _licenseLegalVersion;
        set
        {
            this.RaiseAndSetIfChanged(ref _licenseLegalVersion, value);
            this.RaisePropertyChanged(nameof(ValidForVersionsText));
        }
    }

    /// <summary>
    /// Computed on every read. Internal owners get a fixed text; every other owner type, including
    /// null, gets the localized ValidForVersions string with LicenseLegalVersion inserted.
    /// </summary>
    public string ValidForVersionsText
    {
        get
        {
            if (OwnerType != TelnoRen.Licensing.Core.Api.v2.Types.OwnerType.Internal)
            {
                return Loc.Service.GetFormattedString(@"License.Info.ValidForVersions", LicenseLegalVersion);
            }
            else
            {
                return "Internal license valid for all versions.";
            }
        }
    }

    public string ProductName
    {
        get => _productName;
        // The setter is private; only UpdateProductInformation writes it.
        private set => this.RaiseAndSetIfChanged(ref _productName, value);
    }

    public string LicenseSupportedProducts
    {
        get => _licenseSupportedProducts;
        set => this.RaiseAndSetIfChanged(ref _licenseSupportedProducts, value);
    }

    public bool IsEvaluationLicense
    {
        get => _isEvaluationLicense;
        set => this.RaiseAndSetIfChanged(ref _isEvaluationLicense, value);
    }

    public string LicenseName
    {
        get => _licenseName;
        set => this.RaiseAndSetIfChanged(ref _licenseName, value);
    }

    public bool IsLicenseNameVisible
    {
        get => _isLicenseNameVisible;
        set => this.RaiseAndSetIfChanged(ref _isLicenseNameVisible, value);
    }

    public string LicenseType
    {
        get => _licenseType;
        set => this.RaiseAndSetIfChanged(ref _licenseType, value);
    }

    public string LicenseOwner
    {
        get => _licenseOwner;
        set => this.RaiseAndSetIfChanged(ref _licenseOwner, value);
    }

    /// <summary>
    /// Read-only pass-throughs to the observable helpers created in the constructor.
    /// </summary>
    public int LicenseHasNumCameras => _licenseHasNumCamerasProp.Value;
    public bool LicenseHasLaunchMonitor => _licenseHasLaunchMonitorProp.Value;
    public bool LicenseHasSensorPlate => _licenseHasSensorPlateProp.Value;


    public string LicenseValidExpireDate
    {
        get => _licenseValidExpireDate;
        set => this.RaiseAndSetIfChanged(ref _licenseValidExpireDate, value);
    }

    public string LicenseUpdateExpireDate
    {
        get => _licenseUpdateExpireDate;
        set => this.RaiseAndSetIfChanged(ref _licenseUpdateExpireDate, value);
    }

    /// <summary>Gets/sets URI to new version download page.</summary>
    public string NewVersionDownloadUri
    {
        get => _newVersionDownloadUri;
        set => this.RaiseAndSetIfChanged(ref _newVersionDownloadUri, value);
    }

    public bool IsLicenseValid
    {
        get => _isLicenseValid;
        set => this.RaiseAndSetIfChanged(ref _isLicenseValid, value);
    }

    /// <summary>
    /// Not backed by a field, so UpdateVersionInformation raises PropertyChanged for it by hand,
    /// which makes bindings read the service's value again.
    /// </summary>
    public SmartTime SmartTime => _licenseService.SmartTimeResult;


    /// <summary>
    /// Runs at construction and on every LicenseChanged event. The step order matters.
    /// UpdateLicenseInformation sets IsLicenseValid, which UpdateLicenseError uses for the sign.
    /// UpdateOwnerInformation sets LicenseOwner before UpdateLicenseState checks it.
    /// UpdateVersionInformation sets LicenseLegalVersion and CurrentVersion before the
    /// version-too-old text is formatted. Reordering the steps would make later ones read stale
    /// values.
    /// </summary>
    public void HandleLicenseChanged()
    {
        // As in the remote handler, a timeout is thrown outside the try and is not logged here.
        if (!_syncRoot.TryEnter(System.TimeSpan.FromSeconds(5)))
        {
            throw new System.TimeoutException("Concurrency dead-lock. Timed out waiting for lock.");
        }

        try
        {
            if (_isDisposed)
            {
                return;
            }

            Log.Licensing.Debug(@"Entry");

            TelnoRen.Licensing.Core.Api.v2.Dto.Response remoteCheckResponse = _licenseService.RemoteCheckResponse;
            // The license must be non-null: the update steps read its members without a null
            // check, while the response is always accessed with null propagation.
            TelnoRen.Licensing.Core.MotionCatalystLicense license = _licenseService.LicenseInformation;

            // Update UI properties.
            UpdateLicenseInformation(remoteCheckResponse, license);
            UpdateOwnerInformation(remoteCheckResponse, license);
            UpdateVersionInformation(remoteCheckResponse, license);
            UpdateLicenseError(remoteCheckResponse);
            UpdateProductInformation(license, remoteCheckResponse);
            UpdateLicenseState(remoteCheckResponse, license);
        }
        catch (System.Exception ex)
        {
            Log.VM.Error(ex, "Error updating VM.");
        }
        finally
        {
            _syncRoot.Exit();
        }
    }

    /// <summary>
    /// With no response, or no license in it, the name is null and hidden; a name made only of
    /// whitespace is also hidden.
    /// </summary>
    private void UpdateLicenseInformation(TelnoRen.Licensing.Core.Api.v2.Dto.Response response, MotionCatalystLicense license)
    {
        IsLicenseValid = _licenseService.IsValid();
        LicenseName = response?.License?.Name;
        IsLicenseNameVisible = !string.IsNullOrWhiteSpace(response?.License?.Name);
        LicenseType = license.Type.ToString();
        LicenseReferenceId = response?.License?.ReferenceId;
    }

    private void UpdateOwnerInformation(TelnoRen.Licensing.Core.Api.v2.Dto.Response response, MotionCatalystLicense license)
    {
        LicenseOwner = license.Owner;
        // The OwnerType setter notifies ValidForVersionsText, so the versions text switches
        // between the internal and the localized form.
        OwnerType = response?.License?.OwnerType;
    }

    private void UpdateVersionInformation(TelnoRen.Licensing.Core.Api.v2.Dto.Response response, MotionCatalystLicense license)
    {
        LicenseLegalVersion = GetLatestEligibleVersionMajorMinorVersionText(license);
        IsEvaluationLicense = response?.License?.IsTrial ?? false;
        // The value LicenseLegalVersion keeps is the response's latest eligible version formatted
        // to two components, or null when the response, its versions or LatestEligible is missing.
        LicenseLegalVersion = response?.Versions?.LatestEligible?.VersionWrapper.ToString(2);

        // The download address is only written when a new version is available; otherwise it keeps
        // whatever an earlier refresh set.
        if (_licenseService.IsNewVersionAvailable())
        {
            NewVersionDownloadUri = response?.Versions?.LatestEligible?.DownloadPageURL;
        }

        // The running application's version; the version-too-old message shows it next to
        // LicenseLegalVersion.
        CurrentVersion = ProductInformation.ShortVersion;
        this.RaisePropertyChanged(nameof(SmartTime));
    }

    /// <summary>
    /// Computes the state, clears LicenseType when the license includes the MotionPlayer flag and
    /// enables support information for an invalid license with an owner. It sets State last, so
    /// StateChanged listeners already see the other updated properties.
    /// </summary>
    private void UpdateLicenseState(TelnoRen.Licensing.Core.Api.v2.Dto.Response response, MotionCatalystLicense license)
    {
        LicenseInfoStatesEnum newLicenseState = UpdateLicenseExpiration(response, license);

        if (license.Products.HasFlag(MotionCatalystLicense.LicenseProducts.MotionPlayer))
        {
            LicenseType = "";
        }

        // This is the only place that sets ShowInformationForSupport to true; only the
        // invalid-verification handler resets it to false, so a normal refresh does not clear it.
        if (newLicenseState == LicenseInfoStatesEnum.WarnInvalidLicense && !string.IsNullOrEmpty(LicenseOwner))
        {
            ShowInformationForSupport = true;
        }

        SetState(newLicenseState);
    }

    /// <summary>
    /// Besides the expiry values, it also writes the wrong-product and version-too-old texts, and
    /// it returns the state computed by LicenseService.GetLicenseState.
    /// </summary>
    private LicenseInfoStatesEnum UpdateLicenseExpiration(TelnoRen.Licensing.Core.Api.v2.Dto.Response response, MotionCatalystLicense license)
    {
        System.DateTime? licenseExpireDate = response?.License?.LicenseExpireWrapper?.UtcDateTime;
        System.DateTime? updatesExpireDate = response?.License?.UpdatesExpireWrapper?.UtcDateTime;

        LicenseInfoStatesEnum newLicenseState = LicenseService.GetLicenseState(_licenseService);

        if (newLicenseState == LicenseInfoStatesEnum.WarnProductNotSupported)
        {
            // Each error text is only rewritten when its state applies; in other states it keeps
            // its previous value.
            ProductNotSupportedErrorText = (string)Loc.Service.GetFormattedString(@"License.Error.WrongProduct", license.Products, IsTelnoRen ? "TelnoRen" : "MotionCatalyst");
        }

        if (newLicenseState == LicenseInfoStatesEnum.WarnIllegalVersionState)
        {
            IllegalVersionErrorText = (string)Loc.Service.GetFormattedString(@"License.Error.VersionTooOld", LicenseLegalVersion, CurrentVersion);
        }

        // A missing date means the license has no expiry, shown as "Never"; the same holds for the
        // updates date below.
        LicenseValidExpireDate = licenseExpireDate.HasValue
            ? Loc.Service.FormatDate(licenseExpireDate.Value)
            : "Never";
        LicenseUpdateExpireDate = updatesExpireDate.HasValue
            ? Loc.Service.FormatDate(updatesExpireDate.Value)
            : "Never";

        // TotalDays is clamped at zero and the cast truncates, so an expiry 10.7 days ahead gives
        // 10 and a past date gives 0; a missing date also gives 0.
        LicenseDaysUntilValidExpire = (uint)(licenseExpireDate.HasValue
            ? (uint)System.Math.Max(0.0, (licenseExpireDate.Value - System.DateTime.Now).TotalDays)
            : 0);
        LicenseDaysUntilUpdateExpire = (uint)(updatesExpireDate.HasValue
            ? (uint)System.Math.Max(0.0, (updatesExpireDate.Value - System.DateTime.Now).TotalDays)
            : 0);

        return newLicenseState;
    }

    private void UpdateLicenseError(TelnoRen.Licensing.Core.Api.v2.Dto.Response response)
    {
        // Uses IsLicenseValid, which was set earlier in the same refresh by
        // UpdateLicenseInformation.
        DialogSignSymbol = IsLicenseValid ? LicenseDialogSignSymbol.LicenseOk : LicenseDialogSignSymbol.LicenseWarning;
        // A missing code becomes 0, which GetFriendlyMessageForLicenseCode maps to an empty
        // explanation.
        LicenseErrorCode = response?.License?.VerificationCode ?? 0;
        LicenseErrorCodeExplanation = GetFriendlyMessageForLicenseCode(LicenseErrorCode);
    }

    private void UpdateProductInformation(MotionCatalystLicense license, TelnoRen.Licensing.Core.Api.v2.Dto.Response response)
    {
        ResponseLicense.ProductsList responseLicenseProducts = response?.License?.Products;
        ProductName = license.Products.ToString();
        // Lists the products from the response joined with ", ", for example "A, B"; the text is
        // empty when the response has no product list.
        LicenseSupportedProducts = responseLicenseProducts != null
            ? string.Join(", ", responseLicenseProducts.Products)
            : string.Empty;
    }

    static string GetLatestEligibleVersionMajorMinorVersionText(MotionCatalystLicense licenseInfo)
    {
        if (licenseInfo.ApplicationVersion.IsNullOrEmpty())
        {
            return "";
        }

        string tempLicenseVersion;
        string licenseVersion = licenseInfo.ApplicationVersion;
        if (System.Version.TryParse(licenseVersion, out System.Version version))
        {
            tempLicenseVersion = version.ToString(2);
        }
        else
        {
            Log.VM.Error($@"Could not parse license version [{licenseVersion}].");
            tempLicenseVersion = licenseVersion;
        }

        return tempLicenseVersion;
    }

    /// <summary>
    /// Maps verification codes to localized texts: codes 1 to 6 mean the check was prevented, 101
    /// and 102 mean OK, 103 means activated on a new machine, and 201 to 205 each have their own
    /// failure text. Any other code, including 0, gives an empty string.
    /// </summary>
    private static string GetFriendlyMessageForLicenseCode(int status)
    {
        switch (status)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                return Loc.Service.GetString(@"License.Status.CheckPrevented");
            case 101:
            case 102:
                return Loc.Service.GetString(@"License.Status.OK");
            case 103:
                return Loc.Service.GetString(@"License.Status.ActivatedNewMachine");
            case 201:
                return Loc.Service.GetString(@"License.Status.DoesNotExist");
            case 202:
                return Loc.Service.GetString(@"License.Status.RecentlyActivatedElsewhere");
            case 203:
                return Loc.Service.GetString(@"License.Status.Banned");
            case 204:
                return Loc.Service.GetString(@"License.Status.NotActivated");
            case 205:
                return Loc.Service.GetString(@"License.Status.FreeTrialUsed");
            default:
                return string.Empty;
        }
    }

    /// <summary>Gets the number of days before new versions are disabled.</summary>
    public uint LicenseDaysUntilUpdateExpire
    {
        get => _licenseDaysUntilUpdateExpire;
        set => this.RaiseAndSetIfChanged(ref _licenseDaysUntilUpdateExpire, value);
    }

    /// <summary>Gets the number of days before license expire.</summary>
    public uint LicenseDaysUntilValidExpire
    {
        get => _licenseDaysUntilValidExpire;
        set => this.RaiseAndSetIfChanged(ref _licenseDaysUntilValidExpire, value);
    }

    /// <summary>
    /// These three flags are derived from DialogSignSymbol, and its setter notifies all of them.
    /// </summary>
    public bool ShowWarningSign => DialogSignSymbol == LicenseDialogSignSymbol.LicenseWarning;

    public bool ShowOkSign => DialogSignSymbol == LicenseDialogSignSymbol.LicenseOk;

    public bool ShowProgressSign => DialogSignSymbol == LicenseDialogSignSymbol.RemoteCheckProgressIndicator;

    /// <summary>
    /// Private. The setter raises ValidForVersionsText on every assignment, even if the value is
    /// unchanged, but raises no change for OwnerType itself.
    /// </summary>
    OwnerType? OwnerType
    {
        get => _ownerType;
        set
        {
            _ownerType = value;
            this.RaisePropertyChanged(nameof(ValidForVersionsText));
        }
    }
    /// <summary>
    /// The setter logs every assignment at debug level. It computes changed before
    /// RaiseAndSetIfChanged overwrites the field, so StateChanged fires only on a real change and
    /// after PropertyChanged.
    /// </summary>
    public LicenseInfoStatesEnum State
    {
        get => _state;
        private set
        {
            Log.VM.Debug($"{value}");
            bool changed = _state != value;
            this.RaiseAndSetIfChanged(ref _state, value);
            if (changed)
            {
                StateChanged?.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Gets/sets value that indicates whether local license state is shown or remote license verification state is shown.
    /// </summary>
    public bool ShowRemoteStateText
    {
        get => _showRemoteStateText;
        set => this.RaiseAndSetIfChanged(ref _showRemoteStateText, value);
    }

    public bool ShowInformationForSupport
    {
        get => _showInformationForSupport;
        set => this.RaiseAndSetIfChanged(ref _showInformationForSupport, value);
    }

    public string LicenseVerificationState
    {
        get => _licenseVerificationState;
        set => this.RaiseAndSetIfChanged(ref _licenseVerificationState, value);
    }

    public string RemoteVerificationState
    {
        get => _remoteVerificationState;
        set => this.RaiseAndSetIfChanged(ref _remoteVerificationState, value);
    }

    /// <summary>Sets a new state for this class.</summary>
    public void SetState(LicenseInfoStatesEnum newLicenseState)
    {
        // The State setter is private, so this method is the only way other code can set the
        // state, and it goes through the same change notification.
        State = newLicenseState;
    }

    /// <summary>
    /// Only written when the computed state is WarnProductNotSupported.
    /// </summary>
    public string ProductNotSupportedErrorText
    {
        get => _productNotSupportedErrorText;
        set => this.RaiseAndSetIfChanged(ref _productNotSupportedErrorText, value);
    }

    /// <summary>
    /// Only written when the computed state is WarnIllegalVersionState.
    /// </summary>
    public string IllegalVersionErrorText
    {
        get => _illegalVersionErrorText;
        set => this.RaiseAndSetIfChanged(ref _illegalVersionErrorText, value);
    }
}
