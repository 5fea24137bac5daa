/*
 * Per-take counters incremented by take id. Only IncrementShared takes a count, which defaults to
 * 1.
 */
namespace TelnoRen.Model.Interfaces.Analytics;

public interface ITakeStatsModel
{
    void IncrementUploaded(int takeId);
    void IncrementShared(int takeId, int times = 1);
    void IncrementExported(int takeId);
    void IncrementOpened(int takeId);
    void IncrementPlayedBack(int takeId);
}
