using System;

namespace TelnoRen.ViewModel.Interfaces.Assessment
{
    /// <summary>
    /// Per-station row VM surfaced in the assessment station-switcher dropdown.
    /// </summary>
    public interface IStationItemVM : IDisposable
    {
        /// <summary>
        /// Identifies the station when switching. Name is for display only.
        /// </summary>
        System.Guid StationId { get; }
        string Name { get; }
        bool IsActive { get; }
        /// <summary>
        /// Display text for the connection state.
        /// </summary>
        string ConnectionStatus { get; }

        /// <summary>
        /// Display name of the player currently occupying this station.
        /// </summary>
        string ActivePlayerName { get; }

    }
}
