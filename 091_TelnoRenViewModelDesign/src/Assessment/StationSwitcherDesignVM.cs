/*
 * Feeds the station switcher a constant scene: two stations with the left one active and named in
 * the header, an AUTO mode badge and the switcher visible. The station list and the four commands
 * are built once in the constructor. All other get-only state keeps its defaults, so flags such as
 * IsCapturing, IsSwitching and ShowError are false and the switch status is Idle.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Assessment;
using System.Reactive.Disposables;
using TelnoRen.Model.Interfaces.Station;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.Assessment;

public sealed class StationSwitcherDesignVM : IStationSwitcherVM
{
    public StationSwitcherDesignVM()
    {
        ActiveStationName = "LH BBox";
        ActivePlayerName = "";
        SwitchModeName = "Handedness";
        StationModeBadge = "AUTO";
        IsVisible = true;

        // No reference to the inner ObservableCollection is kept, so the read-only wrapper always
        // holds exactly these two items. ActiveStationName matches the entry created with isActive
        // true.
        Stations = new ReadOnlyObservableCollection<IStationItemVM>(
            new ObservableCollection<IStationItemVM>
            {
                new StationItemDesignVM("LH BBox", isActive: true,  connectionStatus: "2 plates connected"),
                new StationItemDesignVM("RH BBox", isActive: false, connectionStatus: "2 plates connected"),
            });

        // No-op commands — design-time only
        SwitchToStationCommand = ReactiveCommand.Create<Guid>(_ => { });
        CycleStationCommand    = ReactiveCommand.Create(() => { });
        // Like SwitchToStationCommand, these take a Guid, the type of each item's StationId, and
        // discard it; CycleStationCommand above takes no parameter.
        NextPlayerCommand      = ReactiveCommand.Create<Guid>(_ => { });
        SwapPlayersCommand     = ReactiveCommand.Create<Guid>(_ => { });
    }

    public bool IsVisible { get; }
    public string ActiveStationName { get; }
    public string ActivePlayerName { get; }
    public bool HasHandednessMismatch { get; }
    public bool IsOverrideActive { get; }
    public ReadOnlyObservableCollection<IStationItemVM> Stations { get; }
    public ICommand SwitchToStationCommand { get; }
    public ICommand CycleStationCommand { get; }
    public ICommand NextPlayerCommand { get; }
    public ICommand SwapPlayersCommand { get; }
    public string SwitchModeName { get; }
    public string StationModeBadge { get; }
    public bool IsDropDownOpen { get; set; }
    public bool IsCapturing { get; }
    public bool IsSwitchingStation { get; }
    public bool IsSwitching { get; }
    public string SwitchErrorText { get; }
    public bool ShowError { get; }
    public bool ShowAllStationsUnhealthyBanner { get; }
    public StationReadiness ActiveStationReadiness { get; }
    public StationSwitchStatus SwitchStatus { get; } = StationSwitchStatus.Idle;
    public string LastSwitchReason { get; } = "";

    public void Dispose()
    {
    }
}
