/*
 * Records typed station events with a text description, lists them read-only, and can clear them.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationEventLog
{
    void Log(StationEventType eventType, string description);
    IReadOnlyList<StationEvent> Events { get; }
    void Clear();
}
