/*
 * Replaces the Take_PhaseInfo table with a Bookmark table. MigrationScript creates Bookmark,
 * copies the take-away and downswing phase times into it as bookmarks, and then drops
 * Take_PhaseInfo. The order is required because the copy reads the table that the last step
 * removes.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo40(NativeDB db) : MigrationStepBase(db, 39)
{
    /// <summary>
    /// BookmarkID is the integer primary key and is left out of the later insert, so each row gets
    /// an ID assigned. The unique index allows one bookmark per type per take. If a take has two
    /// phase-1 rows with different times, the insert fails.
    /// </summary>
    private const string SqlAddBookmarkTable = """

                                               CREATE TABLE Bookmark (BookmarkID integer not null, TypeID text, TakeID integer not null, Name text, TimeTicks integer not null, IsDefault integer not null, primary key (BookmarkID));
                                               CREATE UNIQUE INDEX [IDX_Bookmark_TakeID] ON [Bookmark] ([TakeID] ASC, [TypeID] ASC);
                                               """;

    /// <summary>
    /// TimeInterval is split at its first colon: '1200:3400' gives start '1200' and end '3400'.
    /// Phase 1 yields two bookmarks, one at its start and one at its end, and phase 2 yields one at
    /// its end. UNION discards exact duplicate rows, and every bookmark is inserted with IsDefault
    /// 0.
    /// </summary>
    private const string SqlAddBookmarksFromPhaseInfo = """

                                                        -- SwingPhases:
                                                        -- 1: TakeAway
                                                        -- 2: DownSwing

                                                        WITH Bookmarks_CTE AS (
                                                          SELECT
                                                            TakeID,
                                                            SwingPhase,
                                                            substr(TimeInterval, 1, instr(TimeInterval, ':') - 1) AS start,
                                                            substr(TimeInterval,    instr(TimeInterval, ':') + 1) AS end
                                                          FROM Take_PhaseInfo
                                                          WHERE SwingPhase = 1 or SwingPhase = 2
                                                          ORDER BY TakeID, start
                                                        )

                                                        INSERT INTO Bookmark (TypeID, TakeID, Name, IsDefault, TimeTicks)
                                                          SELECT '5bdb8bfd-2576-4cc1-a9fe-af8b37299a97' as TypeID, TakeID, 'Take Away' as Name, 0 as IsDefault, start as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 1  -- Take away phase
                                                          UNION SELECT '4161f12f-ba49-4b9c-a1a0-48ec9be76a45' as TypeID, TakeID, 'Top' as Name, 0 as IsDefault, end as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 1 -- Take away phase
                                                          UNION SELECT '269cf972-5d8d-41b5-9e4c-758367b62426' as TypeID, TakeID, 'Impact' as Name, 0 as IsDefault, end as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 2 -- Downswing phase
                                                          ORDER BY TakeID, TimeTicks

                                                        """;

    /// <summary>
    /// Runs last, after the bookmarks have been copied out of this table.
    /// </summary>
    private const string SqlDropPhaseInfoTable = """

                                                 DROP TABLE Take_PhaseInfo;

                                                 """;


    protected override void MigrationScript()
    {
        Log.Model.Debug("Add Bookmark table...");
        DB.Connection.Execute(SqlAddBookmarkTable);
        Log.Model.Debug("Add Bookmark table...DONE.");

        Log.Model.Debug("Add Bookmarks from Take_PhaseInfo table...");
        DB.Connection.Execute(SqlAddBookmarksFromPhaseInfo);
        Log.Model.Debug("Add Bookmarks from Take_PhaseInfo table...DONE.");

        Log.Model.Debug("Drop Take_PhaseInfo table...");
        DB.Connection.Execute(SqlDropPhaseInfoTable);
        Log.Model.Debug("Drop Take_PhaseInfo table...DONE.");
    }
}
