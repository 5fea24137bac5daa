/*
 * Publishes the licence's data-sharing switch through a BehaviorSubject that starts false and
 * replays its latest value to new subscribers. SubscribeFlags hands the licence features to
 * SetBooleanFeature for the IsEnabled entry and does nothing once disposed; Dispose takes the
 * lock, releases the subject once and marks the model disposed even if that release throws.
 */
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using System.Reactive.Subjects;
using System.Threading;

#pragma warning disable IDE0290

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class DataSharingFlagsModel : IDataSharingFlagsModel
{
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    private readonly BehaviorSubject<bool> _isEnabled = new(false);

    public IObservable<bool> IsEnabled => _isEnabled;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        _isEnabled.SetBooleanFeature(license.Features, FlagDataSharingEnum.IsEnabled);
    }

    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();

        try
        {
            if (_isDisposed)
            {
                return;
            }

            _isEnabled?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
