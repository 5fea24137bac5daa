/*
 * Mirrors the feature flag model's flag cache into a read-only list of debug items for the UI, and
 * reports whether any flags exist. The constructor sets up two subscriptions. One turns each flag
 * into a new item and binds it on the UI dispatcher. The other maps the cache count to IsPresent.
 * Both go into a disposable group that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.FeatureFlags;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public class FeatureFlagsDebugViewVM : ReactiveObject, IFeatureFlagsDebugViewVM, IDisposable
{
    public FeatureFlagsDebugViewVM(IFeatureFlagsModel featureFlagsModel, ISchedulers schedulers)
    {
        featureFlagsModel.Flags
            .Connect()
            .Transform(TransformFlags)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _flags)
            .Subscribe()
            .AddTo(_cds);

        _isPresentProp = featureFlagsModel.Flags.CountChanged
            .Select(count => count > 0)
            .ObserveOn(schedulers.UiDispatcher)
            .ToProperty(this, vm => vm.IsPresent)
            .AddTo(_cds);
    }

    public ReadOnlyObservableCollection<IFeatureFlagItemDebugVM> Flags => _flags;

    /// <summary>
    /// Reads false until the count stream first emits; a count of zero also gives false.
    /// </summary>
    public bool IsPresent => _isPresentProp.Value;

    /// <summary>
    /// Copies the three fields once, so the item does not follow the source flag object afterwards.
    /// </summary>
    private IFeatureFlagItemDebugVM TransformFlags(FeatureFlagItem featureFlag)
    {
        return new FeatureFlagItemDebugVM
        {
            Name = featureFlag.Name,
            Type = featureFlag.Type,
            Value = featureFlag.Value
        };
    }

    public void Dispose()
    {
        _cds?.Dispose();
        _isPresentProp?.Dispose();
    }

    private readonly ReadOnlyObservableCollection<IFeatureFlagItemDebugVM> _flags;
    private readonly ObservableAsPropertyHelper<bool> _isPresentProp;
    private readonly DisposableGroup _cds = new();
}
