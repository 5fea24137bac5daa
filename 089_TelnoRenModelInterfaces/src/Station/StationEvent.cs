using System;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// A single timestamped occurrence within a Station assessment session.
/// </summary>
public sealed record StationEvent(
    DateTime Timestamp,
    StationEventType EventType,
    string Description);
