/*
 * Exposes license-derived product state: branding, add-ons and license type as observable
 * properties, the product as both a subject and a current value, and feature flags.
 */
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.FeatureFlags;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using System.Reactive.Subjects;

namespace TelnoRen.Model.Interfaces;

public interface ILicensedProductModel : IDisposable
{
    IObservableProperty<LicenseSoftwareBranding> Branding { get; }
    IObservableProperty<AddonFunctionality> Addons { get; }
    IObservableProperty<LicenseType> LicenseType { get; }
    string ProductOwner { get; }
    bool HasUpdatesExpired { get; }
    /// <summary>
    /// The subject is public, so any holder can push a new product with OnNext.
    /// </summary>
    BehaviorSubject<LicenseProducts> Product { get; }
    LicenseProducts ProductType { get; }
    IFeatureFlagsModel Features { get; }
}
