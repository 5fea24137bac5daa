using System.Reactive.Linq;
using System.Reactive.Subjects;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Reactive gatekeeper for per-session station configuration.
///
/// <para>
/// The BehaviorSubject instances track the current value and are exposed
/// only as observables through the port interfaces.
/// </para>
/// </summary>
public sealed class StationConfigurationMediator : IStationConfigurationMediator, IPlateConfigurationSourcePort, IStationTopologyPort, IDisposable
{
    /// <summary>
    /// Starts at the enum's default value, so subscribers always receive a value on subscribe, even
    /// before anything is published.
    /// </summary>
    private readonly BehaviorSubject<ConfigurationSource> _configurationSource =
        new(default);

    /// <summary>
    /// Starts at one station, so listeners see a count of 1 until a different count is published.
    /// </summary>
    private readonly BehaviorSubject<int> _stationCount = new(1);

    // ─── Port implementations ───────────────────────────────────────

    public IObservable<ConfigurationSource> PlateConfigurationSource =>
        _configurationSource.AsObservable();

    /// <summary>
    /// AsObservable hides the subject so callers can subscribe but cannot push values or complete
    /// it.
    /// </summary>
    public IObservable<int> StationCount => _stationCount.AsObservable();

    /// <summary>
    /// Publishes the effective plate configuration source.
    /// Idempotent: no-op when the value is already current.
    /// </summary>
    public void PublishConfigurationSource(ConfigurationSource source)
    {
        // Skipping equal values keeps subscribers from seeing repeated notifications for an
        // unchanged source.
        if (_configurationSource.Value == source) return;
        _configurationSource.OnNext(source);
    }

    /// <summary>
    /// Publishes the current station count.
    /// Idempotent: no-op when the value is already current.
    /// </summary>
    public void PublishStationCount(int count)
    {
        if (_stationCount.Value == count) return;
        _stationCount.OnNext(count);
    }

    /// <summary>
    /// Sets the plate configuration source by invoking the registered callback.
    /// If no callback is registered, queues the value for delivery once one
    /// is registered.
    /// </summary>
    public void SetPlateConfigurationSource(ConfigurationSource source)
    {
        if (_setSourceCallback is null)
        {
            // Only the latest value is kept; a second call before registration overwrites the
            // first.
            _pendingSource = source;
            return;
        }

        // Once a callback exists the value goes straight to it and nothing is queued.
        _setSourceCallback(source);
    }

    private Action<ConfigurationSource>? _setSourceCallback;
    private ConfigurationSource? _pendingSource;

    /// <summary>
    /// Registers the callback used to apply the plate configuration source.
    /// If a value was queued before registration it is delivered
    /// immediately. Re-registering replaces the callback.
    /// </summary>
    public void RegisterSetSourceCallback(Action<ConfigurationSource> callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        _setSourceCallback = callback;

        // The queue is cleared before invoking, so a callback that re-enters
        // SetPlateConfigurationSource is not answered with the stale value again.
        if (_pendingSource is { } pending)
        {
            _pendingSource = null;
            callback(pending);
        }
    }

    // ─── Lifecycle ─────────────────────────────────────────────────

    public void Dispose()
    {
        // Disposing the subjects makes later Publish calls throw ObjectDisposedException, since
        // reading Value on a disposed BehaviorSubject throws.
        _configurationSource.Dispose();
        _stationCount.Dispose();
    }
}
