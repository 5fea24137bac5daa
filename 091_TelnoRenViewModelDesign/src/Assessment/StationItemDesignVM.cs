/*
 * Represents one station entry whose name, active flag and connection text come from the caller;
 * the id comes from Guid.NewGuid, so it differs per instance and per run, and the player name is
 * empty.
 */
using TelnoRen.ViewModel.Interfaces.Assessment;
using System.Reactive.Disposables;
using TelnoRen.Model.Interfaces.Station;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.Assessment;

public sealed class StationItemDesignVM : IStationItemVM
{
    public StationItemDesignVM(string name, bool isActive, string connectionStatus)
    {
        StationId = Guid.NewGuid();
        Name = name;
        IsActive = isActive;
        ConnectionStatus = connectionStatus;
    }

    public Guid StationId { get; }
    public string Name { get; }
    public bool IsActive { get; }
    public string ConnectionStatus { get; }
    public string ActivePlayerName { get; } = "";

    public void Dispose()
    {
    }
}
