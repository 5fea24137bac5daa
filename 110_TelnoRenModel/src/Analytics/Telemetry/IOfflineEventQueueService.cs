namespace TelnoRen.Model.Analytics.Telemetry;

/// <summary>
/// Service for managing offline event queue operations.
/// </summary>
public interface IOfflineEventQueueService : IDisposable
{
    /// <summary>
    /// Adds an event to the offline queue for later transmission.
    /// </summary>
    /// <param name="analyticsEvent">Event to enqueue</param>
    void Enqueue(AnalyticsEvent analyticsEvent);

    /// <summary>
    /// Removes and returns the oldest event from the queue.
    /// </summary>
    /// <param name="analyticsEvent">Dequeued event</param>
    /// <returns>True if an event was dequeued, false if queue is empty</returns>
    bool TryDequeue(out AnalyticsEvent analyticsEvent);

    /// <summary>
    /// Returns the oldest event from the queue without removing it.
    /// </summary>
    /// <param name="analyticsEvent">Peeked event</param>
    /// <returns>True if an event was peeked, false if queue is empty</returns>
    bool TryPeek(out AnalyticsEvent analyticsEvent);

    /// <summary>
    /// Forces immediate write of queue to storage (bypassing debounce).
    /// </summary>
    void Flush();

    /// <summary>
    /// Clears all events from the queue and deletes storage file.
    /// </summary>
    void Clear();

    /// <summary>
    /// Gets the number of events currently in the queue.
    /// </summary>
    int Count { get; }
}
