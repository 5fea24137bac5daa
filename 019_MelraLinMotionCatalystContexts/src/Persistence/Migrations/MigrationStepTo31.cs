/*
 * Replaces the database's indexes with one fixed SQL script run by the base step. A set of older
 * indexes is dropped, then new indexes are created on ID, date, name and type columns of the main
 * tables.
 */
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo31 : MigrationSimpleStep
{
    /// <summary>
    /// IF EXISTS and IF NOT EXISTS let the script run on a database that lacks some of the old
    /// indexes or already has some of the new ones. The drops must come first: IDX_Session and
    /// IDX_StudentGroup_Student are dropped and then recreated under the same names with new column
    /// lists. If the old ones were still present, IF NOT EXISTS would skip the create and keep the
    /// old definitions.
    /// </summary>
    private const string SqlScript = (@"
DROP INDEX IF EXISTS IDX_Club;
DROP INDEX IF EXISTS IDX_Facility;
DROP INDEX IF EXISTS IDX_HardwareData;
DROP INDEX IF EXISTS IDX_LaunchMonitorData;
DROP INDEX IF EXISTS IDX_Session;
DROP INDEX IF EXISTS IDX_StrokeConditions;
DROP INDEX IF EXISTS IDX_StrokeData;
DROP INDEX IF EXISTS IDX_Student;
DROP INDEX IF EXISTS IDX_StudentGroup;
DROP INDEX IF EXISTS IDX_StudentGroup_Student;
DROP INDEX IF EXISTS IDX_Take;
DROP INDEX IF EXISTS IDX_VideoClip;

CREATE INDEX IF NOT EXISTS [IDX_BallTrajectoryPoint_LaunchMonitorDataID] ON [BallTrajectoryPoint] ([LaunchMonitorDataID]);
CREATE INDEX IF NOT EXISTS [IDX_Club_Type] ON [Club] ([Type]);
CREATE INDEX IF NOT EXISTS [IDX_ClubTrajectoryPoint_LaunchMonitorDataID] ON [ClubTrajectoryPoint] ([LaunchMonitorDataID]);
CREATE INDEX IF NOT EXISTS [IDX_GroupSession_Date] ON [GroupSession] ([Date] DESC);
CREATE INDEX IF NOT EXISTS [IDX_GroupSession_StudentGroupID] ON [GroupSession] ([GroupSessionID]);
CREATE INDEX IF NOT EXISTS [IDX_HardwareData_IsLinks] ON [HardwareData] ([IsLinks]);
CREATE INDEX IF NOT EXISTS [IDX_Session] ON [Session] ([SessionID], [StudentID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_SessionID] ON [Session] ([SessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_StudentID] ON [Session] ([StudentID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_Date] ON [Session] ([Date] DESC);
CREATE INDEX IF NOT EXISTS [IDX_Student_FirstNameLastName] ON [Student] ([FirstName], [LastName]);
CREATE INDEX IF NOT EXISTS [IDX_Student_InstructorID] ON [Student] ([InstructorID]);
CREATE INDEX IF NOT EXISTS [IDX_StudentGroup_GroupID] ON [StudentGroup] ([GroupID]);
CREATE INDEX IF NOT EXISTS [IDX_StudentGroup_Student] ON [StudentGroup_Student] (StudentID, GroupID);
CREATE INDEX IF NOT EXISTS [IDX_Take_GroupSessionID] ON [Take] ([GroupSessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_SessionID] ON [Take] ([SessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_TakeID] ON [Take] ([TakeID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_PhaseInfo_TakeID] ON [Take_PhaseInfo] ([TakeID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_PhaseInfo_SwingPhase] ON [Take_PhaseInfo] ([SwingPhase]);
CREATE INDEX IF NOT EXISTS [IDX_VideoClip_HardwareDataID] ON [VideoClip] ([HardwareDataID]);
CREATE INDEX IF NOT EXISTS [IDX_VideoClip_AngleName] ON [VideoClip] ([Angle] ASC, [Name] ASC);");

    public MigrationStepTo31(NativeDB db) : base(db, 30, SqlScript, TimeSpan.FromSeconds(5))
    {
    }
}
