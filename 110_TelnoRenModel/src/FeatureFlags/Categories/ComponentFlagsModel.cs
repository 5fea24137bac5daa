/*
 * Publishes a single licence switch, KCSEnabled, through a BehaviorSubject that starts false and
 * replays its latest value to each new subscriber. SubscribeFlags passes the licence features to
 * SetBooleanFeature for that entry; Dispose releases the subject once under the lock.
 */
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using System.Reactive.Subjects;
using System.Threading;

#pragma warning disable IDE0290

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class ComponentFlagsModel : IComponentFlagsModel
{
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    private readonly BehaviorSubject<bool> _kcs = new(false);

    /// <summary>
    /// Typed as IObservable, so consumers can read values but not push them through this property.
    /// </summary>
    public IObservable<bool> KCS => _kcs;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        _kcs.SetBooleanFeature(license.Features, ComponentsEnum.KCSEnabled);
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

            _kcs?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
