/*
 * Take view models register a take id with two callbacks and get back a handle, and disposing that
 * handle unregisters them. The constructor hooks the unit of work's UpdatedTake event and a merged
 * signal from the two active playback takes, and Dispose detaches both. Registrations sit in a
 * per-take dictionary behind one lock. Callbacks run outside that lock on array snapshots, so a
 * callback may register or dispose a handle without changing the loop that called it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.General.Notifications;

/// <summary>
/// One source of take notifications for many take view models: forwards the unit of work's
/// UpdatedTake to the registrations of that take id, and reports the view ports a take is open in
/// whenever the take shown in view port A or B changes (and once when a registration is made).
/// </summary>
public sealed class TakeNotificationHub : ITakeNotifications, IDisposable
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPlaybackModel _playbackModel;
    /// <summary>
    /// Guards _registrations and _isDisposed; every read or write of either is made under it.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by take id. A list is dropped along with its last registration, so the keys are just
    /// the takes still registered.
    /// </summary>
    private readonly Dictionary<int, List<Registration>> _registrations = new();
    private readonly IDisposable _playbackSubscription;
    private bool _isDisposed;

    public TakeNotificationHub(IUnitOfWork unitOfWork, IPlaybackModel playbackModel)
    {
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));

        _unitOfWork.UpdatedTake += OnUpdatedTake;
        // Both streams are mapped to one dummy value only so they can be merged. Any emission from
        // A or B recomputes the view ports of every registered take.
        _playbackSubscription = _playbackModel.ActivePlaybackTakeA.Select(_ => 0)
            .Merge(_playbackModel.ActivePlaybackTakeB.Select(_ => 0))
            .Subscribe(_ => OnOpenTakesChanged());
    }

    public IDisposable Register(int takeId, Action<Take> onTakeUpdated, Action<ViewPort[]> onOpenViewPortsChanged)
    {
        ArgumentNullException.ThrowIfNull(onTakeUpdated);
        ArgumentNullException.ThrowIfNull(onOpenViewPortsChanged);

        // Two registrations for the same take are separate entries, and each gets every callback.
        var registration = new Registration(this, takeId, onTakeUpdated, onOpenViewPortsChanged);
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            if (!_registrations.TryGetValue(takeId, out var list))
                _registrations[takeId] = list = new List<Registration>();
            list.Add(registration);
        }

        // The current state is reported at once, so the caller need not wait for the next change.
        onOpenViewPortsChanged(GetOpenViewPorts(takeId));
        return registration;
    }

    /// <summary>
    /// Only the first call acts. The table is cleared under the lock before the sources are
    /// detached, so an event raised after the clear finds nothing to call.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _registrations.Clear();
        }

        _unitOfWork.UpdatedTake -= OnUpdatedTake;
        _playbackSubscription.Dispose();
    }

    private void OnUpdatedTake(Take take)
    {
        if (take == null)
            return;
        foreach (var registration in Snapshot(take.Id))
            registration.OnTakeUpdated(take);
    }

    /// <summary>
    /// View ports are computed once per take, and that one array goes to all of the take's
    /// registrations.
    /// </summary>
    private void OnOpenTakesChanged()
    {
        List<int> takeIds;
        lock (_gate)
            takeIds = _registrations.Keys.ToList();

        foreach (var takeId in takeIds)
        {
            var viewPorts = GetOpenViewPorts(takeId);
            foreach (var registration in Snapshot(takeId))
                registration.OnOpenViewPortsChanged(viewPorts);
        }
    }

    /// <summary>
    /// Nulls are dropped and repeats removed: {A, null, A} gives [A], and a take shown nowhere
    /// gives an empty array.
    /// </summary>
    private ViewPort[] GetOpenViewPorts(int takeId) =>
        _playbackModel.GetViewPortForTakeId(takeId)
            .Where(viewPort => viewPort.HasValue)
            // The playback model's ViewPort and this one both number A = 0 and B = 1.
            .Select(viewPort => (ViewPort)(int)viewPort.Value)
            .Distinct()
            .ToArray();

    private Registration[] Snapshot(int takeId)
    {
        lock (_gate)
            return _registrations.TryGetValue(takeId, out var list) ? list.ToArray() : Array.Empty<Registration>();
    }

    /// <summary>
    /// Registration keeps reference equality, so this removes exactly this handle. A second
    /// dispose, or one after the hub's Dispose, finds nothing and returns.
    /// </summary>
    private void Remove(Registration registration)
    {
        lock (_gate)
        {
            if (!_registrations.TryGetValue(registration.TakeId, out var list))
                return;
            list.Remove(registration);
            if (list.Count == 0)
                _registrations.Remove(registration.TakeId);
        }
    }

    private sealed class Registration(TakeNotificationHub hub, int takeId, Action<Take> onTakeUpdated, Action<ViewPort[]> onOpenViewPortsChanged) : IDisposable
    {
        public int TakeId { get; } = takeId;
        public Action<Take> OnTakeUpdated { get; } = onTakeUpdated;
        public Action<ViewPort[]> OnOpenViewPortsChanged { get; } = onOpenViewPortsChanged;

        public void Dispose() => hub.Remove(this);
    }
}
