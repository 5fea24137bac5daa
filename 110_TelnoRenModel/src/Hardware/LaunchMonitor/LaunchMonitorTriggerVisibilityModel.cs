/*
 * Exposes whether the launch monitor trigger should be shown, derived from the sport activity
 * stream: it is true only while the activity is baseball. Each new activity value updates
 * IsVisible and raises its change notification through the ReactiveUI property helper.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.DomainModel.Core;
using ReactiveUI;
using TelnoRen.Model.Interfaces.State;

namespace TelnoRen.Model.Hardware.LaunchMonitor;

public sealed class LaunchMonitorTriggerVisibilityModel : ReactiveObject, ILaunchMonitorTriggerVisibilityModel
{
    private readonly ObservableAsPropertyHelper<bool> _isVisibleProp;

    // One-time Dispose guard so repeated DI-container teardowns are safe.
    private bool _isDisposed;

    public LaunchMonitorTriggerVisibilityModel(ISportActivityModel sportActivityModel)
    {
        _isVisibleProp = sportActivityModel.Activity
            .Select(activity => activity == ActivityEnum.Baseball)
            .ToProperty(this, m => m.IsVisible);
    }

    public bool IsVisible => _isVisibleProp.Value;

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            // Disposing the helper ends its subscription to the activity stream.
            _isVisibleProp.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
