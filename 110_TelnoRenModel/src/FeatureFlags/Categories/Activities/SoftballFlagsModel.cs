/*
 * Exposes softball batting and pitching flags as boolean observables that start at false.
 * SubscribeFlags derives one value from the license's products and branding and passes it for both
 * flags. Dispose releases both subjects once under a lock.
 */
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

public sealed class SoftballFlagsModel : ISoftballActivityFlagsModel
{
    private readonly BehaviorSubject<bool> _isSoftballBattingEnabled = new(false);
    private readonly BehaviorSubject<bool> _isSoftballPitchingEnabled = new(false);

    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public IObservable<bool> IsSoftballBattingEnabled => _isSoftballBattingEnabled;

    public IObservable<bool> IsSoftballPitchingEnabled => _isSoftballPitchingEnabled;

    public void SubscribeFlags(
        MotionCatalystLicense license)
    {
        // Both conditions must hold: Products.HasFlag(MotionCatalyst) must be true and Branding
        // must be Softball. For example, a license with MotionCatalyst but another branding yields
        // false. So does Softball branding without MotionCatalyst in Products.
        var isSoftball =
            license.Products.HasFlag(MotionCatalystLicense.LicenseProducts.MotionCatalyst) &&
            license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Softball;

        _isSoftballBattingEnabled.SetBooleanFeature(
            license.Features,
            FlagSoftballActivityEnum.SoftballBatting,
            isSoftball);

        _isSoftballPitchingEnabled.SetBooleanFeature(
            license.Features,
            FlagSoftballActivityEnum.SoftballPitching,
            isSoftball);
    }

    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                _isSoftballBattingEnabled?.Dispose();
                _isSoftballPitchingEnabled?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
