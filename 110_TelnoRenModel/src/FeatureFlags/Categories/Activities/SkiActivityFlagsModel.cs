/*
 * Exposes the ski-jump feature flag as a boolean observable that starts at false. SubscribeFlags
 * sets it from a license, and Dispose releases it once under a lock.
 */
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

public sealed class SkiActivityFlagsModel : ISkiActivityFlagsModel
{
    private readonly BehaviorSubject<bool> _isSkiJumpEnabled = new(false);

    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public IObservable<bool> IsSkiJumpEnabled => _isSkiJumpEnabled;

    public void SubscribeFlags(
        MotionCatalystLicense license)
    {
        // This is true only when the license's Branding equals Ski; any other branding gives
        // false. The result is passed as the third argument for the SkiJump key.
        var isSki = license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Ski;
        _isSkiJumpEnabled.SetBooleanFeature(
            license.Features,
            FlagSkiActivityEnum.SkiJump,
            isSki);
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

                _isSkiJumpEnabled?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
