/*
 * Mirrors the current license into three observable properties (branding, add-ons and license
 * type) and into the feature flags model, and repeats this whenever the license service raises
 * LicenseChanged. Product selection is not stored here: Product, ProductType and SetProduct pass
 * straight through to the product model. The constructor reads LicenseInformation at once, so the
 * license service must already hold a license when this model is built.
 */
using System.Reactive.Subjects;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v3.Dto;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using System.Text;

namespace TelnoRen.Model;

public sealed class LicensedProductModel : ILicensedProductModel
{
    private readonly ObservableProperty<MotionCatalystLicense.AddonFunctionality> _addons;
    private readonly ObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding> _branding;
    private readonly ILicenseService _licenseService;
    private readonly ObservableProperty<MotionCatalystLicense.LicenseType> _licenseType;
    private readonly IProductModel _productModel;
    private bool _isDisposed;

    public LicensedProductModel(
        IProductModel productModel,
        ILicenseService licenseService,
        IFeatureFlagsModel featureFlagsModel)
    {
        // All three dependencies are required. The feature flags model becomes Features, and this
        // model disposes it along with itself.
        _productModel = productModel ?? throw new ArgumentNullException(nameof(productModel));
        _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

        Features = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));

        MotionCatalystLicense license = _licenseService.LicenseInformation;

        _branding = new ObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding>(license.Branding);
        _addons = new ObservableProperty<MotionCatalystLicense.AddonFunctionality>(license.AddonFunctions);
        _licenseType = new ObservableProperty<MotionCatalystLicense.LicenseType>(license.Type);

        // Besides repeating the values just given to the properties, this pushes the license into
        // the feature flags model and logs its flags.
        UpdateFromLicense(license);

        _licenseService.LicenseChanged += OnLicenseServiceOnLicenseChanged;
        _licenseService.LicenseVerificationChanged += LicenseServiceOnLicenseVerificationChanged;
    }

    public IObservableProperty<MotionCatalystLicense.AddonFunctionality> Addons => _addons;

    public IObservableProperty<MotionCatalystLicense.LicenseSoftwareBranding> Branding => _branding;

    public IFeatureFlagsModel Features { get; }

    /// <summary>
    /// Asked of the license service on every read rather than cached.
    /// </summary>
    public bool HasUpdatesExpired => _licenseService.HasUpdatesExpired();

    public IObservableProperty<MotionCatalystLicense.LicenseType> LicenseType => _licenseType;


    /// <summary>
    /// Exposes the underlying observable that stores the current product selection. The subject will
    /// replay the actual <see cref="MotionCatalystLicense.LicenseProducts"/> value. Consumers can subscribe
    /// to react when the product is updated without needing access to the concrete
    /// <see cref="IProductModel"/> implementation.
    /// </summary>
    public BehaviorSubject<MotionCatalystLicense.LicenseProducts> Product => _productModel.Product;

    /// <summary>
    /// Read from the license service each time, so it follows a changed license without relying on
    /// the LicenseChanged handler.
    /// </summary>
    public string ProductOwner => _licenseService.LicenseInformation.Owner;

    public MotionCatalystLicense.LicenseProducts ProductType => _productModel.ProductType;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The LicenseChanged handler is detached first, so a license change raised after this
            // point no longer writes to the properties being disposed.
            _licenseService.LicenseChanged -= OnLicenseServiceOnLicenseChanged;

            // After the three properties, the feature flags model is disposed too. The cast throws
            // InvalidCastException if it does not implement IDisposable.
            _branding.Dispose();
            _addons.Dispose();
            _licenseType.Dispose();
            ((IDisposable)Features).Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetProduct(MotionCatalystLicense.LicenseProducts product) =>
        _productModel.SetProduct(product);

    private void OnLicenseServiceOnLicenseChanged()
    {
        UpdateFromLicense(_licenseService.LicenseInformation);
    }

    /// <summary>
    /// Removes itself on its first call, so each subscription handles a single LicenseChanged and
    /// does nothing else.
    /// </summary>
    private void OnLicenseServiceOnLicenseChangedAfterChangingLicense()
    {
        // One time delegate
        _licenseService.LicenseChanged -= OnLicenseServiceOnLicenseChangedAfterChangingLicense;
    }

    private void LicenseServiceOnLicenseVerificationChanged(LicenseVerification licenseVerification)
    {
        if (licenseVerification.Status == LicenseStatus.Updated)
        {
            // Removing before adding keeps at most one copy of the one-shot handler attached,
            // however many Updated verifications arrive before the next license change.
            _licenseService.LicenseChanged -= OnLicenseServiceOnLicenseChangedAfterChangingLicense;
            _licenseService.LicenseChanged += OnLicenseServiceOnLicenseChangedAfterChangingLicense;
        }
    }

    private void UpdateFromLicense(MotionCatalystLicense license)
    {
        _branding.Value = license.Branding;
        _addons.Value = license.AddonFunctions;
        _licenseType.Value = license.Type;
        Features.UpdateFeatures(license);

        LogFeatureFlags(license);
    }

    private void LogFeatureFlags(MotionCatalystLicense license)
    {
        // A license with no feature list, or an empty one, logs nothing.
        if (license.Features == null || license.Features.Count == 0)
        {
            return;
        }

        var log = new StringBuilder();

        log.AppendLine("Feature flags assigned to the license:");

        // After one leading space, each name is left-aligned in 35 columns. For example, a flag
        // named Video with value 3 gives " Video", 30 spaces, then ": 3".
        license.Features.ForEach(feature
            => log.AppendLine($" {feature.Name,-35}: {feature.Value}"));

        Log.Model.Info(log.ToString());
    }
}
