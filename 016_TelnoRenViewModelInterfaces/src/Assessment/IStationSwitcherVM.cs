using TelnoRen.Model.Interfaces.Station;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment
{
    /// <summary>
    /// Toolbar dropdown shown inside an assessment that lets an operator switch
    /// to another station on the same site.
    /// </summary>
    public interface IStationSwitcherVM : IDisposable
    {
        /// <summary>
        /// Visibility of the switcher in the toolbar.
        /// </summary>
        bool IsVisible { get; }
        string ActiveStationName { get; }
        string ActivePlayerName { get; }

        /// <summary>
        /// Set when the player's handedness does not match the station.
        /// </summary>
        bool HasHandednessMismatch { get; }
        bool IsOverrideActive { get; }
        ReadOnlyObservableCollection<IStationItemVM> Stations { get; }

        /// <summary>
        /// Activates the chosen station. Command param is an `IStationItemVM`.
        /// </summary>
        ICommand SwitchToStationCommand { get; }

        /// <summary>
        /// Moves to the next station in the Stations list.
        /// </summary>
        ICommand CycleStationCommand { get; }

        /// <summary>
        /// Next player and swap players change who occupies a station, not which station is active.
        /// </summary>
        ICommand NextPlayerCommand { get; }

        ICommand SwapPlayersCommand { get; }

        string SwitchModeName { get; }

        string StationModeBadge { get; }

        /// <summary>
        /// One-line trace of the most recent switch attempt.
        /// </summary>
        string LastSwitchReason { get; }

        /// <summary>
        /// Bound two-way so the view and the VM agree on whether the list is open.
        /// </summary>
        bool IsDropDownOpen { get; set; }

        /// <summary>
        /// True while a capture is running.
        /// </summary>
        bool IsCapturing { get; }

        /// <summary>
        /// True while a station switch is in progress.
        /// </summary>
        bool IsSwitchingStation { get; }

        /// <summary>
        /// Detailed switch state. IsSwitching, ShowError and SwitchErrorText summarise it for
        /// binding.
        /// </summary>
        StationSwitchStatus SwitchStatus { get; }

        bool IsSwitching { get; }

        string SwitchErrorText { get; }

        bool ShowError { get; }

        /// <summary>
        /// Shown when no station reports healthy.
        /// </summary>
        bool ShowAllStationsUnhealthyBanner { get; }

        /// <summary>
        /// Readiness snapshot for the currently active station.
        /// </summary>
        StationReadiness ActiveStationReadiness { get; }
    }
}
