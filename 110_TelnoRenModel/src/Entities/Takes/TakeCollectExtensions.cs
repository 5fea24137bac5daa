/*
 * Records a take's collect progress. Each method finds the take by id and does nothing when it is
 * missing. Otherwise it creates the collect record on first use, stamps the stage and the UTC
 * time, then upserts and saves that record.
 */
namespace TelnoRen.Model.Entities.Takes;

using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Contexts.Interfaces;

/// <summary>
/// TakeCollectExtensions
/// </summary>
public static class TakeCollectExtensions
{
    /// <summary>
    /// Update collect infor for take as extracted
    /// </summary>
    public static void UpdateTakeCollectAsExtracted(this IScDbContext context, int takeId, string criteria, long size)
    {
        var take = context.Takes.FirstOrDefault(f => f.Id == takeId);
        if (take is null)
        {
            return;
        }
        // A take with no collect record gets a new one here, so either stage can be the first one
        // recorded.
        take.Collect ??= new TakeCollect();
        take.Collect.TakeId = take.Id;
        take.Collect.Criteria = criteria;
        take.Collect.Stage = StageEnum.Extracted;
        take.Collect.LastUpdate = DateTime.UtcNow;
        take.Collect.Size = size;
        context.TakesCollects.UpsertAndSaveChanges(take.Collect);
    }

    /// <summary>
    /// Update collect infor for take as uploaded
    /// </summary>
    public static void UpdateTakeCollectAsUploaded(this IScDbContext context, int takeId)
    {
        var take = context.Takes.FirstOrDefault(f => f.Id == takeId);
        if (take is null)
        {
            return;
        }
        take.Collect ??= new TakeCollect();
        take.Collect.TakeId = take.Id;
        // Only the stage and the time change here. Criteria and size stay as the extracted step
        // left them, or unset if that step never ran.
        take.Collect.Stage = StageEnum.Uploaded;
        take.Collect.LastUpdate = DateTime.UtcNow;
        context.TakesCollects.UpsertAndSaveChanges(take.Collect);
    }
}
