/*
 * Exposes one feature flag, free movement, as a boolean observable that starts at false.
 * SubscribeFlags sets it from a license, and Dispose releases the subject once under a lock.
 */
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

public sealed class OtherActivityFlagsModel : IOtherActivityFlagsModel
{
    private readonly BehaviorSubject<bool> _isFreeMovementEnabled = new(false);

    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public IObservable<bool> IsFreeMovementEnabled => _isFreeMovementEnabled;

    public void SubscribeFlags(
        MotionCatalystLicense license)
    {
        // Only the FreeMovement key is read from license.Features. The third argument is false and
        // does not depend on the license's branding or products.
        _isFreeMovementEnabled.SetBooleanFeature(
            license.Features,
            FlagOtherActivityEnum.FreeMovement,
            false);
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

                _isFreeMovementEnabled?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
