/*
 * Exposes the current license's branding, add-on functions and type as observable properties, and
 * keeps the selected sport in line with the license. The constructor seeds the sport from saved
 * settings and then applies the license at once, which may override and save it. Each
 * LicenseChanged event reapplies the license. A Verified status also arms a one-shot handler that
 * overrides the sport again on the next LicenseChanged. Product and ProductType are passed through
 * from the product model.
 */
using System;
using System.Reactive.Subjects;
using MelraLin.Utils.Rx;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using MelraLin.ObvaNex.Dto;
using SportEnum = MelraLin.ObvaNex.Dto.SportEnum;

namespace MotionCatalyst;

public class LicensedProductModel : ILicensedProductModel
{
    private readonly ObservableProperty<MotionCatalystLicense.AddonFunctionality> _addons;
    private readonly ObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding> _branding;
    private readonly LicenseService                                                       _licenseService;
    private readonly ObservableProperty<MotionCatalystLicense.LicenseType>         _licenseType;
    private readonly IProductModel                                                        _productModel;
    private readonly ISettingsModel                                                       _settingsModel;
    private readonly ObservableProperty<SportEnum>                                        _sport;

    private          bool                                                                 _isDisposed;

    public LicensedProductModel( IProductModel productModel, LicenseService licenseService, ISettingsModel settingsModel )
    {
        _productModel   = productModel ?? throw new ArgumentNullException( nameof(productModel));
        _licenseService = licenseService   ?? throw new ArgumentNullException( nameof( licenseService ) );
        _settingsModel  = settingsModel   ?? throw new ArgumentNullException( nameof( settingsModel ) );

        // This settings value lasts only briefly: UpdateFromLicense below runs the license-based
        // sport override before the constructor returns.
        _sport    = new ObservableProperty<SportEnum>( settingsModel.General.Sport );

        var licenseInformation = _licenseService.LicenseInformation;

        _branding  = new ObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding>( licenseInformation.Branding );
        _addons    = new ObservableProperty<MotionCatalystLicense.AddonFunctionality>( licenseInformation.AddonFunctions );
        _licenseType = new ObservableProperty<MotionCatalystLicense.LicenseType>( licenseInformation.Type );

        // Runs before the event subscriptions, so the first values come from the license as it
        // stands at construction.
        UpdateFromLicense( licenseInformation );

        _licenseService.LicenseChanged             += OnLicenseServiceOnLicenseChanged;
        _licenseService.LicenseVerificationChanged += LicenseServiceOnLicenseVerificationChanged;
    }

    public IObservableProperty<MotionCatalystLicense.AddonFunctionality> Addons => _addons;

    public IObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding> Branding => _branding;

    /// <summary>
    /// Asked of the license service on each read rather than cached.
    /// </summary>
    public bool HasUpdatesExpired => _licenseService.HasUpdatesExpired();

    public IObservableProperty<MotionCatalystLicense.LicenseType> LicenseType => _licenseType;

    public BehaviorSubject<MotionCatalystLicense.LicenseProducts> Product => _productModel.Product;

    public string ProductOwner => _licenseService.LicenseInformation.Owner;

    public bool IsMotionCatalystOnly => _licenseService.LicenseInformation.Products.Equals( MotionCatalystLicense.LicenseProducts.MotionCatalyst )
                                     && _licenseService.LicenseInformation.Branding != MotionCatalystLicense.LicenseSoftwareBranding.MotionCatalystOnly;

    public MotionCatalystLicense.LicenseProducts ProductType => _productModel.ProductType;

    public IObservableProperty<SportEnum> Sport => _sport;

    public void Dispose()
    {
        if( _isDisposed ) return;

        try
        {
            // Only the LicenseChanged handler is detached here; the flag is set in finally, so a
            // repeated Dispose does nothing even if a disposal throws.
            _licenseService.LicenseChanged -= OnLicenseServiceOnLicenseChanged;
            _sport.Dispose();
            _branding.Dispose();
            _addons.Dispose();
            _licenseType.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetProduct( MotionCatalystLicense.LicenseProducts product )
    {
        _productModel.SetProduct( product );
    }

    public void SetSport( SportEnum sportEnum )
    {
        // The settings file is written only when the sport actually changes; the observable is
        // assigned in either case.
        if( _settingsModel.General.Sport != sportEnum )
        {
            _settingsModel.General.Sport = sportEnum;
            _settingsModel.General.Save();
        }

        _sport.Value = sportEnum;
    }

    private void OnLicenseServiceOnLicenseChanged()
    {
        UpdateFromLicense( _licenseService.LicenseInformation );
    }

    private void OnLicenseServiceOnLicenseChangedAfterChangingLicense()
    {
        // Detaches itself first, so it runs once each time a Verified status arms it.
        _licenseService.LicenseChanged    -= OnLicenseServiceOnLicenseChangedAfterChangingLicense;
        var license               =  _licenseService.LicenseInformation;
        OverrideSelectedSportFromLicense( license );
    }

    private void OverrideSelectedSportFromLicense( MotionCatalystLicense license )
    {
        // This check comes before the branding switch: whenever IsMotionCatalystOnly holds, the
        // sport becomes Generic whatever the branding.
        if( IsMotionCatalystOnly )
        {
            SetSport( SportEnum.Generic );
            return;
        }

        // Golf, OemGolf, TourGolf and WhiteLabel map to Golf, MotionCatalystOnly to None and
        // Tennis to Tennis, and any other branding falls back to Golf. Each choice goes through
        // SetSport, so the settings are saved whenever the sport differs.
        switch( license.Branding )
        {
            case MotionCatalystLicense.LicenseSoftwareBranding.Golf:
            case MotionCatalystLicense.LicenseSoftwareBranding.OemGolf:
            case MotionCatalystLicense.LicenseSoftwareBranding.TourGolf:
            case MotionCatalystLicense.LicenseSoftwareBranding.WhiteLabel:
                SetSport( SportEnum.Golf );
                break;

            case MotionCatalystLicense.LicenseSoftwareBranding.MotionCatalystOnly:
                SetSport( SportEnum.None );
                break;

            case MotionCatalystLicense.LicenseSoftwareBranding.Tennis:
                SetSport( SportEnum.Tennis );
                break;

            default:
                SetSport( SportEnum.Golf );
                break;
        }
    }

    private void LicenseServiceOnLicenseVerificationChanged( LicenseVerification licenseVerification )
    {
        if( licenseVerification.Status == LicenseStatus.Verified )
        {
            // No event actually fires when a new valid license is installed. Detect this here and hook to the next license changed event.
            _licenseService.LicenseChanged    -= OnLicenseServiceOnLicenseChangedAfterChangingLicense;
            // Removing before adding keeps at most one subscription, even if Verified is reported
            // several times before the next license change.
            _licenseService.LicenseChanged    += OnLicenseServiceOnLicenseChangedAfterChangingLicense;
        }
    }

    /// <summary>
    /// Called from the constructor and on every LicenseChanged; the three properties are updated
    /// before the sport override reads the license.
    /// </summary>
    private void UpdateFromLicense( MotionCatalystLicense license )
    {
        _branding.Value    = license.Branding;
        _addons.Value      = license.AddonFunctions;
        _licenseType.Value = license.Type;

        OverrideSelectedSportFromLicense( license );
    }
}
