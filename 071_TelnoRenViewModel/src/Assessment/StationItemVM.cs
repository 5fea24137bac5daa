/*
 * Presents one station as a bindable item. Its id and name are fixed at construction, the
 * connection status follows a stream of station-state arrays, and the active player's name is read
 * from the station on request. The constructor subscribes to the stream on the main-thread
 * scheduler and keeps that subscription in a group released by Dispose. Only the constructor calls
 * RefreshPlayerName here, so other callers must invoke it to pick up player changes.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment
{
    public sealed class StationItemVM : ReactiveObject, IStationItemVM, IDisposable
    {
        private readonly IStation _station;
        private bool _isActive;
        private bool _isDisposed;

        private readonly DisposableGroup _subscriptions = new(System.Array.Empty<System.IDisposable>());

        private string _connectionStatus = string.Empty;
        private string _activePlayerName = "";

        public StationItemVM(
            IStation station,
            IObservable<System.Collections.Immutable.ImmutableArray<StationState>> stationStates)
        {
            // Checked before any use, so a null station fails here rather than inside the
            // subscription setup.
            System.ArgumentNullException.ThrowIfNull(station);
            _station = station;

            StationId = station.Id;
            Name = station.Name;

            // ObserveOn delivers updates on the main-thread scheduler, so ConnectionStatus change
            // notifications reach bindings on that thread.
            stationStates
                .ForStation(station.Id)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(OnStationStateChanged)
                .AddTo(_subscriptions);

            RefreshPlayerName();
        }

        public Guid StationId { get; }
        public string Name { get; }

        public bool IsActive
        {
            get => _isActive;
            set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set => this.RaiseAndSetIfChanged(ref _connectionStatus, value);
        }

        public string ActivePlayerName
        {
            get => _activePlayerName;
            set => this.RaiseAndSetIfChanged(ref _activePlayerName, value);
        }

        public void RefreshPlayerName()
        {
            var player = _station.ActivePlayer;
            // Trim drops the stray space when a name part is empty, e.g. "Ana" plus "" gives
            // "Ana".
            ActivePlayerName = player is null
                ? ""
                : $"{player.FirstName} {player.LastName}".Trim();
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls harmless; the subscriptions are released only once.
            if (_isDisposed) return;

            _subscriptions.Dispose();
            _isDisposed = true;
        }

        private void OnStationStateChanged(StationState state)
        {
            // A null state clears the status to empty instead of keeping the previous text.
            ConnectionStatus = state?.Health.ToSwitcherConnectionStatusText() ?? string.Empty;
        }
    }
}
