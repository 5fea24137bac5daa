/*
 * Creates the Bookmark table, fills it from the swing phases in Take_PhaseInfo and then drops
 * Take_PhaseInfo, as the step from version 39. The order matters: the insert needs the new table,
 * and the old table may only be dropped once its rows are copied.
 */
using Dapper;

using MotionCatalyst.Logging;

using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
/// Create the Bookmark table and move data from Take_PhaseInfo.
/// </summary>
internal sealed class MigrationStepTo40 : MigrationStepBase
{
    public MigrationStepTo40( NativeDB db ) : base( db, 39 )
    {
    }

    protected override void MigrationScript()
    {
        Log.Model.Debug( "Add Bookmark table..." );
        DB.Connection.Execute( SqlAddBookmarkTable );
        Log.Model.Debug( "Add Bookmark table...DONE." );

        Log.Model.Debug( "Add Bookmarks from Take_PhaseInfo table..." );
        DB.Connection.Execute( SqlAddBookmarksFromPhaseInfo );
        Log.Model.Debug( "Add Bookmarks from Take_PhaseInfo table...DONE." );

        Log.Model.Debug( "Drop Take_PhaseInfo table..." );
        DB.Connection.Execute( SqlDropPhaseInfoTable );
        Log.Model.Debug( "Drop Take_PhaseInfo table...DONE." );
    }

    /// <summary>
    /// TimeInterval holds 'start:end' and is split at the colon. '100:250' in phase 1 yields a Take
    /// Away bookmark at 100 and a Top bookmark at 250, and phase 2 yields an Impact bookmark at its
    /// end. Only phases 1 and 2 are read.
    /// </summary>
    private const string SqlAddBookmarksFromPhaseInfo = @"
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
  SELECT ""5bdb8bfd-2576-4cc1-a9fe-af8b37299a97"" as TypeID, TakeID, ""Take Away"" as Name, 0 as IsDefault, start as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 1  -- Take away phase
  UNION SELECT ""4161f12f-ba49-4b9c-a1a0-48ec9be76a45"" as TypeID, TakeID, ""Top"" as Name, 0 as IsDefault, end as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 1 -- Take away phase
  UNION SELECT ""269cf972-5d8d-41b5-9e4c-758367b62426"" as TypeID, TakeID, ""Impact"" as Name, 0 as IsDefault, end as TimeTicks FROM Bookmarks_CTE WHERE SwingPhase = 2 -- Downswing phase
  ORDER BY TakeID, TimeTicks
";

    /// <summary>
    /// BookmarkID is not supplied by the insert, so the database assigns it; the unique index
    /// allows one bookmark of each type per take.
    /// </summary>
    private const string SqlAddBookmarkTable = @"
CREATE TABLE Bookmark (BookmarkID integer not null, TypeID text, TakeID integer not null, Name text, TimeTicks integer not null, IsDefault integer not null, primary key (BookmarkID));
CREATE UNIQUE INDEX [IDX_Bookmark_TakeID] ON [Bookmark] ([TakeID] ASC, [TypeID] ASC);";

    private const string SqlDropPhaseInfoTable = @"
DROP TABLE Take_PhaseInfo;
";
}
