/*
 * Filters the inner capture model's force plate and pressure pad lists by the active station's
 * configured identifiers, and passes video devices, launch monitors and audio devices through
 * unchanged. Each filtered list is rebuilt whenever its source collection, the active station or
 * the plate assignments signal changes. A Scan step can keep the last shown list instead of an
 * empty result, and the outcome is diffed into the base class list. Dispose releases the
 * subscription group before the base model.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Station;

/// <summary>
/// Decorates <see cref="DevicesToCaptureModel"/> to filter ForcePlates and PressurePads
/// lists based on station configuration. When a station configuration specifies device
/// identifiers, only matching devices appear. When no configuration is present or
/// no identifiers are configured, all discovered devices are shown (legacy behavior).
/// </summary>
public sealed class StationDeviceFilter : DevicesToCaptureModel
{
  private readonly IObservableList<MelraLin.Collect.Core.Audio.IAudioDevice> _filteredAudioDevices;
  private readonly DisposableGroup _subscriptions = new DisposableGroup();

  public StationDeviceFilter(DevicesToCaptureModel inner, IStationModel stationModel)
  {
    ArgumentNullException.ThrowIfNull(inner);
    ArgumentNullException.ThrowIfNull(stationModel);

    VideoDevices = inner.VideoDevices;
    LaunchMonitors = inner.LaunchMonitors;
    _filteredAudioDevices = inner.AudioDevices;

    // Combine active station with a "plate assignments changed" signal;
    // live plate assignment changes force a re-projection.
    var configSignal = stationModel.PlateAssignmentsChanged.StartWith(System.Reactive.Unit.Default);
    // Because configSignal starts with a value, this emits as soon as ActiveStation does, without
    // waiting for a first assignments change.
    var stationAndConfig = stationModel.ActiveStation
      .CombineLatest(configSignal, (station, _) => station);

    // ToCollection passes the whole current collection on each change, so every projection filters
    // the full set. Where and Select unwrap the Scan state, and EditDiff applies only the
    // differences to ForcePlatesList.
    _subscriptions.Add(inner.ForcePlates
      .Connect()
      .ToCollection()
      .CombineLatest(stationAndConfig, ProjectForcePlates)
      .Scan((previous: (IReadOnlyCollection<ForcePlateDeviceWithInfo>?) null, wasNonEmpty: false), SuppressTransientEmpty<ForcePlateDeviceWithInfo>)
      .Where(s => s.previous is not null)
      .Select(s => s.previous!)
      .Subscribe(v => ForcePlatesList.EditDiff(v)));

    // Same pipeline as for force plates, matched against the station's pressure pad identifiers.
    _subscriptions.Add(inner.PressurePads
      .Connect()
      .ToCollection()
      .CombineLatest(stationAndConfig, ProjectPressurePads)
      .Scan((previous: (IReadOnlyCollection<PressurePadDeviceWithInfo>?) null, wasNonEmpty: false), SuppressTransientEmpty<PressurePadDeviceWithInfo>)
      .Where(s => s.previous is not null)
      .Select(s => s.previous!)
      .Subscribe(v => PressurePadsList.EditDiff(v)));
  }


  /// <summary>
  /// The flag reports whether the unfiltered input had devices, not the filtered result, so the
  /// Scan can tell a filter that matched nothing from no devices at all. A null station or an empty
  /// identifier set returns the input as is; otherwise devices match by the exact string of their
  /// identifier.
  /// </summary>
  private static (IReadOnlyCollection<ForcePlateDeviceWithInfo> value, bool wasNonEmpty) ProjectForcePlates(
    IReadOnlyCollection<ForcePlateDeviceWithInfo> devices,
    IStation? station)
  {
    if (station is null) return (devices, devices.Count > 0);
    var identifiers = station.ForcePlateIdentifiers;
    if (identifiers.Count == 0) return (devices, devices.Count > 0);
    var filtered = devices.Where(d => identifiers.Contains(d.Device.Identifier.ToStringId())).ToList();
    return (filtered, devices.Count > 0);
  }

  private static (IReadOnlyCollection<PressurePadDeviceWithInfo> value, bool wasNonEmpty) ProjectPressurePads(
    IReadOnlyCollection<PressurePadDeviceWithInfo> devices,
    IStation? station)
  {
    if (station is null) return (devices, devices.Count > 0);
    var identifiers = station.PressurePadIdentifiers;
    if (identifiers.Count == 0) return (devices, devices.Count > 0);
    var filtered = devices.Where(d => identifiers.Contains(d.Device.Identifier.ToStringId())).ToList();
    return (filtered, devices.Count > 0);
  }

  /// <summary>
  /// Example: two plates are shown, then a station change matches none of three discovered plates,
  /// so current is empty with isNonEmpty true and the previous two stay. If all devices vanish,
  /// isNonEmpty is false and the empty list is emitted. Once true, the state flag stays true.
  /// </summary>
  private static (IReadOnlyCollection<T>? previous, bool wasNonEmpty) SuppressTransientEmpty<T>(
    (IReadOnlyCollection<T>? previous, bool wasNonEmpty) state,
    (IReadOnlyCollection<T> current, bool isNonEmpty) pair)
  {
    var (current, isNonEmpty) = pair;
    if (current.Count == 0 && isNonEmpty && state.wasNonEmpty)
      return (state.previous!, true);

    return (current, current.Count > 0 || state.wasNonEmpty);
  }

  public override IObservableList<TelnoRen.Model.Interfaces.IVideoDeviceModelDevice> VideoDevices { get; }

  public override IObservableList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorDevice> LaunchMonitors { get; }

  protected override IObservableList<MelraLin.Collect.Core.Audio.IAudioDevice> AudioDevicesList =>
    _filteredAudioDevices;

  private bool _isDisposed;

  public override void Dispose()
  {
    if (_isDisposed) return;
    try
    {
      _subscriptions.Dispose();
      base.Dispose();
    }
    finally
    {
      // The flag is set in finally, so a dispose that throws is not retried on a later call.
      _isDisposed = true;
    }
  }
}
