/*
 * Selection state for sensor plate versions: a settable current choice, full and visible read-only
 * collections, and observable streams of the available set's snapshots and of whether none exist.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using System.Collections.ObjectModel;
using ReactiveUI;

public interface ISensorPlateVersionsVM : IDisposable, IReactiveObject
{
    ISensorPlateVersionSelectorVM SelectedSensorPlateVersion { get; set; }
    ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> AvailableSensorPlateVersions { get; }
    IObservable<IReadOnlyCollection<ISensorPlateVersionSelectorVM>> AvailableSensorPlateVersionsSnapshots { get; }
    ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> VisibleSensorPlateVersions { get; }
    IObservable<bool> NoSensorPlateVersionsAvailable { get; }
}
