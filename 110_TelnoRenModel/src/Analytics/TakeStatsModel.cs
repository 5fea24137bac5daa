/*
 * Records per-take usage counts: each call runs one counter increment for the given take id
 * through the unit of work, choosing the matching TakeStatsCounter.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Analytics;

namespace TelnoRen.Model.Analytics;

public class TakeStatsModel(IUnitOfWork unitOfWork) : ITakeStatsModel
{
    public void IncrementUploaded(int takeId) => unitOfWork.Do(db => db.IncrementTakeStat(takeId, TakeStatsCounter.Uploaded));
    /// <summary>
    /// times sets how far the shared counter is raised, so three shares can be recorded in one call
    /// by passing 3.
    /// </summary>
    public void IncrementShared(int takeId, int times = 1) => unitOfWork.Do(db => db.IncrementTakeStat(takeId, TakeStatsCounter.Shared, times));
    public void IncrementExported(int takeId) => unitOfWork.Do(db => db.IncrementTakeStat(takeId, TakeStatsCounter.Exported));
    public void IncrementOpened(int takeId) => unitOfWork.Do(db => db.IncrementTakeStat(takeId, TakeStatsCounter.Opened));
    public void IncrementPlayedBack(int takeId) => unitOfWork.Do(db => db.IncrementTakeStat(takeId, TakeStatsCounter.PlayedBack));
}
