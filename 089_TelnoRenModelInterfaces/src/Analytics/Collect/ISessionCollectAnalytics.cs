/*
 * Session analytics: one async call records a given take, and another records the current session.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface ISessionCollectAnalytics
{
    Task CollectAsync(Take take);
    Task CollectCurrentSessionAsync();
}
