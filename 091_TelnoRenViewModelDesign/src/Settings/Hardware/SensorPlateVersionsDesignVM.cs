/*
 * Lists every known sensor plate version as a selector and selects the first. The list is exposed
 * both directly and as a one-shot snapshot stream. The visible list is the same collection, with
 * no filtering.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class SensorPlateVersionsDesignVM : ReactiveObject, ISensorPlateVersionsVM
{
    public SensorPlateVersionsDesignVM()
    {
        // Select is lazy, but the ObservableCollection constructor enumerates it immediately, so
        // each selector is created once.
        var all = SensorPlateVersions.AllKnownVersions.Select(v => new SensorPlateVersionSelectorDesignVM(v));

        AvailableSensorPlateVersions =
            new ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM>(
                        new ObservableCollection<ISensorPlateVersionSelectorVM>(all));

        // FirstOrDefault yields null when no versions are known.
        SelectedSensorPlateVersion = AvailableSensorPlateVersions.FirstOrDefault();

        // Completes without emitting, so subscribers receive neither true nor false.
        NoSensorPlateVersionsAvailable = System.Reactive.Linq.Observable.Empty<bool>();

        AvailableSensorPlateVersionsSnapshots =
            System.Reactive.Linq.Observable.Return<IReadOnlyCollection<ISensorPlateVersionSelectorVM>>(
                AvailableSensorPlateVersions);
    }

    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSensorPlateVersions { get; }

    public IObservable<IReadOnlyCollection<ISensorPlateVersionSelectorVM>> AvailableSensorPlateVersionsSnapshots
    { get; }

    public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> VisibleSensorPlateVersions =>
        AvailableSensorPlateVersions;

    public IObservable<bool> NoSensorPlateVersionsAvailable { get; }
    /// <summary>
    /// This is a plain auto-property. Assigning it raises no property-change notification, despite
    /// the ReactiveObject base.
    /// </summary>
    public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
    public void Dispose() { }
}
