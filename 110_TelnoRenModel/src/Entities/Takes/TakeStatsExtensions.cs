using System.Linq;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace TelnoRen.Model.Entities.Takes;

/// <summary>
/// Single-statement counter increments on <see cref="TakeStats"/>.
/// </summary>
public static class TakeStatsExtensions
{
    /// <summary>
    /// SQLite extended result codes for primary-key and unique constraint violations, kept here so
    /// a failed insert of a stats row can be told apart from other errors.
    /// </summary>
    private const int SqliteConstraintPrimaryKey = 1555;
    private const int SqliteConstraintUnique = 2067;

    /// <summary>
    /// Adds <paramref name="times"/> to one counter of the take's stats. The first increment of a
    /// take creates its stats row with the counter set to <paramref name="times"/>; if another
    /// writer created the row in the meantime (the insert hits the key), the delta is applied to
    /// that row instead.
    /// </summary>
    public static void IncrementTakeStat(this IScDbContext context, int takeId, TakeStatsCounter counter, int times = 1)
    {
        if (ApplyDelta(context, takeId, counter, times) > 0)
        {
            return;
        }

        var stats = new TakeStats { TakeId = takeId };
        SetCounter(stats, counter, times);
        var entry = context.TakesStats.Add(stats);
        try
        {
            context.SaveChanges();
        }
        catch (DbUpdateException e) when (e.InnerException is SqliteException
                                          {
                                              SqliteExtendedErrorCode: SqliteConstraintPrimaryKey or SqliteConstraintUnique
                                          })
        {
            entry.State = EntityState.Detached;
            ApplyDelta(context, takeId, counter, times);
        }
    }

    /// <summary>
    /// Applies a single counter delta on the take's stats row in one UPDATE
    /// statement and returns the number of rows affected. With no
    /// <see cref="TakeStats"/> row yet, the UPDATE matches zero rows.
    /// </summary>
    private static int ApplyDelta(IScDbContext context, int takeId, TakeStatsCounter counter, int delta)
    {
        // The filter is built once and shared by every branch, so each counter runs as its own
        // single UPDATE on this take's row only.
        var q = context.TakesStats.Where(s => s.TakeId == takeId);
        // An unknown counter value returns 0, the same result as a missing stats row, so callers
        // cannot tell the two apart.
        return counter switch
        {
            TakeStatsCounter.Opened => q.ExecuteUpdate(s => s.SetProperty(x => x.Opened, x => x.Opened + delta)),
            TakeStatsCounter.PlayedBack => q.ExecuteUpdate(s => s.SetProperty(x => x.PlayedBack, x => x.PlayedBack + delta)),
            TakeStatsCounter.Shared => q.ExecuteUpdate(s => s.SetProperty(x => x.Shared, x => x.Shared + delta)),
            TakeStatsCounter.Exported => q.ExecuteUpdate(s => s.SetProperty(x => x.Exported, x => x.Exported + delta)),
            TakeStatsCounter.Uploaded => q.ExecuteUpdate(s => s.SetProperty(x => x.Uploaded, x => x.Uploaded + delta)),
            _ => 0,
        };
    }

    /// <summary>
    /// Sets the counter to an absolute value.
    /// </summary>
    private static void SetCounter(TakeStats stats, TakeStatsCounter counter, int value)
    {
        // Unlike ApplyDelta, this only changes the entity in memory; nothing is written until the
        // context saves, and an unknown counter leaves the stats unchanged.
        switch (counter)
        {
            case TakeStatsCounter.Opened:
                stats.Opened = value;
                break;
            case TakeStatsCounter.PlayedBack:
                stats.PlayedBack = value;
                break;
            case TakeStatsCounter.Shared:
                stats.Shared = value;
                break;
            case TakeStatsCounter.Exported:
                stats.Exported = value;
                break;
            case TakeStatsCounter.Uploaded:
                stats.Uploaded = value;
                break;
        }
    }
}
