/*
 * Turns the model's list of available sensor plate versions into sorted selector view models, with
 * a "None" entry first, and binds them on the UI dispatcher into two collections: every entry, and
 * only the user-visible ones. Each sorted list is also pushed into a snapshot subject. The
 * selected entry is found by matching the model's selected version against the latest snapshot.
 * Setting the selection sends the version back to the model, with an intent and, when a version is
 * requested, an amplifier serial found from detected devices and the active station. Dispose ends
 * the subscriptions and completes the snapshot subject.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class SensorPlateVersionsVM : ReactiveObject, ISensorPlateVersionsVM
{
    private readonly ObservableAsPropertyHelper<ISensorPlateVersionSelectorVM> _selectedSensorPlateVersionProp;
    private readonly ISensorPlateVersionModel _sensorPlateVersionModel;
    private readonly IDetectedSensorPlateDevicesModel _detectedDevicesModel;
    private readonly IStationModel _stationModel;
    private readonly DisposableGroup _cds = new DisposableGroup();
    /// <summary>
    /// Starts as an empty array so CombineLatest can resolve the selection (to null) before the
    /// first list arrives.
    /// </summary>
    private readonly BehaviorSubject<IReadOnlyCollection<ISensorPlateVersionSelectorVM>> _availableSensorPlateVersionsSnapshots
        = new BehaviorSubject<IReadOnlyCollection<ISensorPlateVersionSelectorVM>>(Array.Empty<ISensorPlateVersionSelectorVM>());
    private readonly ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> _availableSensorPlateVersions;
    private readonly ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> _visibleSensorPlateVersions;
    private bool _isDisposed;

    public SensorPlateVersionsVM(ISensorPlateVersionModel sensorPlateVersionModel, ISchedulers schedulers,
        IDetectedSensorPlateDevicesModel detectedDevicesModel = null, IStationModel stationModel = null)
    {
        ArgumentNullException.ThrowIfNull(schedulers);
        _sensorPlateVersionModel = sensorPlateVersionModel ?? throw new ArgumentNullException(nameof(sensorPlateVersionModel));
        _detectedDevicesModel = detectedDevicesModel;
        _stationModel = stationModel;

        // Descending on "Version == null" puts the None entry (true) ahead of real versions, which
        // then sort by display name.
        var comparisonFunc = SortExpressionComparer<ISensorPlateVersionSelectorVM>
            .Descending(t => t.Version == null)
            .ThenByAscending(v => v.FriendlyName);

        // A one-item list merged with the model's versions by Or, so None is always offered.
        var none = new SourceList<ISensorPlateVersionSelectorVM>();
        none.Add(new SensorPlateVersionSelectorNoneVM());



        // Counts only the model's versions, so this is true when the model has none even though
        // None is still listed.
        NoSensorPlateVersionsAvailable = sensorPlateVersionModel.AllAvailableVersions.CountChanged
            .Select(count => count == 0);

        var connectedList = sensorPlateVersionModel.AllAvailableVersions.Connect()
                .Transform<ISensorPlateVersion, ISensorPlateVersionSelectorVM>(v => new SensorPlateVersionSelectorVM(v))
            .Or(none.Connect())
            .Sort(comparisonFunc, SortOptions.None);

        // Bind runs before ToCollection, so the UI collection is updated before the same list is
        // published as a snapshot, both on the UI dispatcher.
        _cds.Add(connectedList
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _availableSensorPlateVersions)
                .ToCollection()
                .SubCatchLog(versions => _availableSensorPlateVersionsSnapshots.OnNext(versions))
        );

        // Hidden versions drop out of this list only; the selection is still resolved against
        // every available version.
        _cds.Add(connectedList
            .Filter(v => v.Version == null || v.Version.IsAvailableToUser)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _visibleSensorPlateVersions)
            .Subscribe());

        // Picks the first entry equal to the model's version; for a null version the None entry
        // matches and, being sorted first, wins. No match yields null.
        _selectedSensorPlateVersionProp = _sensorPlateVersionModel.SelectedSensorPlateVersion
            .CombineLatest(_availableSensorPlateVersionsSnapshots, (v, l) => l.FirstOrDefault(x => x.Equals(v)))
            .Catch<ISensorPlateVersionSelectorVM, Exception>(
                e =>
                {
                    MotionCatalyst.Logging.Log.VM.Error(e, "Error when retrieving the ISensorPlateVersionSelectorVM instance");
                    return Observable.Empty<ISensorPlateVersionSelectorVM>();
                }
            )
            .ToProperty(this, vm => vm.SelectedSensorPlateVersion);
    }

    public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion
    {
        get => _selectedSensorPlateVersionProp.Value;
        // The setter does not store the value; the getter only changes when the model's selected
        // version stream emits.
        set
        {
            // Choosing "None" records ExplicitNone; a real version or a null value asks for inference
            // from the device.
            var intent = (value is not null && value.Version is null)
                ? Model.Interfaces.Hardware.UserVersionIntent.ExplicitNone
                : Model.Interfaces.Hardware.UserVersionIntent.SelectVersion;

            // An amplifier serial is looked up only when a version is being chosen; ExplicitNone
            // sends null.
            var serial = intent == Model.Interfaces.Hardware.UserVersionIntent.SelectVersion
                ? PickAmplifierSerial()
                : null;

            _sensorPlateVersionModel.SetConfiguredVersion(value?.Version, intent, serial);
        }
    }

    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSensorPlateVersions => _availableSensorPlateVersions;
    public IObservable<IReadOnlyCollection<ISensorPlateVersionSelectorVM>> AvailableSensorPlateVersionsSnapshots => _availableSensorPlateVersionsSnapshots;
    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> VisibleSensorPlateVersions => _visibleSensorPlateVersions;
    public IObservable<bool> NoSensorPlateVersionsAvailable { get; }

    /// <summary>
    /// Two passes over the detected devices: first a plate listed in the active station, then an
    /// unselected-type device with zero dimensions or a known amplifier model. Returns null when
    /// neither model is given or nothing qualifies.
    /// </summary>
    private string PickAmplifierSerial()
    {
        if (_detectedDevicesModel is null) return null;

        // Reads the current list of filtered devices synchronously from the stream.
        var detected = _detectedDevicesModel.FilteredSensorPlateDevices.Latest().FirstOrDefault();
        if (detected is null || detected.Count == 0) return null;

        var activeStationIds = _stationModel?.ActiveStation.Latest().FirstOrDefault()?.ForcePlateIdentifiers;
        // The first pass runs only when the active station lists force plate identifiers; it
        // returns the first parsed serial of a plate whose identifier string is in that list.
        if (activeStationIds is not null && activeStationIds.Count > 0)
        {
            foreach (var d in detected)
            {
                // Multi-plate devices check every plate; single force plate devices check their
                // one identifier.
                if (d.SensorPlateDevice is Model.Interfaces.SensorPlateDeviceMultiPlate mp)
                {
                    foreach (var fp in mp.ForcePlates)
                    {
                        var id = fp.Identifier?.ToStringId();
                        if (id is null || !activeStationIds.Contains(id)) continue;
                        if (MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifierTorbetro
                                .TryParseFromIdentifier(fp.Identifier, out var ampSerial, out _, out _))
                        {
                            return ampSerial;
                        }
                    }
                }
                else if (d.SensorPlateDevice is Model.Interfaces.SensorPlateDeviceForcePlate fp)
                {
                    var id = fp.Identifier?.ToStringId();
                    if (id is null || !activeStationIds.Contains(id)) continue;
                    if (MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifierTorbetro
                            .TryParseFromIdentifier(fp.Identifier, out var ampSerial, out _, out _))
                    {
                        return ampSerial;
                    }
                }
            }
        }

        // The fallback pass ignores the station.
        foreach (var d in detected)
        {
            // Only devices detected as SensorPlateVersion47_Unselected are considered.
            if (d.SensorPlateVersionDetected is not SensorPlateVersion47_Unselected) continue;

            MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifier id = null;
            if (d.SensorPlateDevice is Model.Interfaces.SensorPlateDeviceMultiPlate mp)
            {
                // For a multi-plate device only its first plate's identifier is used.
                id = mp.ForcePlates.FirstOrDefault()?.Identifier;
            }
            else if (d.SensorPlateDevice is Model.Interfaces.SensorPlateDeviceForcePlate fp)
            {
                id = fp.Identifier;
            }

            if (id is null) continue;
            if (!MelraLin.Collect.Core.ForcePlate.ForcePlateIdentifierTorbetro
                    .TryParseFromIdentifier(id, out var contextSerial, out var ampSerial, out var dimensions)) continue;

            // Dimensions of 0 x 0 mm, or an amplifier model prefix, make this device's context
            // serial the answer.
            if (dimensions.Equals(Length2d.FromMillimeters(0, 0)) || IsAmplifierModel(ampSerial))
            {
                return contextSerial;
            }
        }

        return null;
    }

    /// <summary>
    /// Case-insensitive prefix test, so "am6817" and "AM6817-X" both match; null or empty gives
    /// false.
    /// </summary>
    private static bool IsAmplifierModel(string model)
    {
        if (string.IsNullOrEmpty(model)) return false;
        return model.StartsWith("AM6500", StringComparison.OrdinalIgnoreCase)
            || model.StartsWith("AM6800", StringComparison.OrdinalIgnoreCase)
            || model.StartsWith("AM6817", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Repeat calls do nothing; the flag is set in a finally block, so even a failed dispose is not
    /// retried.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            // The selection property is released before the list subscriptions, and the snapshot
            // subject is completed last.
            _selectedSensorPlateVersionProp.Dispose();
            _cds.Dispose();
            _availableSensorPlateVersionsSnapshots.OnCompleted();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
