/*
 * Keeps a thread-safe, in-memory log of station events with UTC timestamps, capped at 500 entries,
 * and drops the oldest entry when full.
 */
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

public sealed class StationEventLog : IStationEventLog
{
  private readonly object _lock = new();
  private readonly List<StationEvent> _events = new();
  private const int MaxEntries = 500;

  public void Log(StationEventType eventType, string description)
  {
    lock (_lock)
    {
      if (_events.Count >= MaxEntries)
        _events.RemoveAt(0);

      _events.Add(new StationEvent(
        DateTime.UtcNow,
        eventType,
        description));
    }
  }

  public IReadOnlyList<StationEvent> Events
  {
    get
    {
      // Returns a copy taken under the lock, so callers can enumerate it while other threads keep
      // logging.
      lock (_lock) return _events.ToList();
    }
  }

  public void Clear()
  {
    lock (_lock) _events.Clear();
  }
}
