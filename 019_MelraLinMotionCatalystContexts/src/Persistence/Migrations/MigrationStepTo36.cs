/*
 * Moves ball and club trajectory points out of the BallTrajectoryPoint and ClubTrajectoryPoint
 * tables into per-take files, and records each file's path in new LaunchMonitorData columns.
 * MigrationScript first reads the take ids that have points, then adds the path columns, then
 * loads the points and Take rows in batches into memory. Two write passes follow: each resolves a
 * take's session and student, writes the file in the student session folder, and updates the path
 * column. The two source tables are dropped only after both passes finish, so every point has been
 * read before its table is gone.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using Dapper;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.Utils.Extensions;
using MoreLinq;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Move ball/club trajectories from DB to files.
/// Add file path to LaunchMonitorData table.
///
/// </summary>
internal sealed class MigrationStepTo36 : MigrationStepBase
{
    /// <summary>
    /// Used only to build the FileStorageService that resolves the student session folders the
    /// files are written into.
    /// </summary>
    private readonly IApplicationPaths _applicationPaths;

    public MigrationStepTo36(NativeDB db, IApplicationPaths applicationPaths)
        : base(db, 35, TimeSpan.FromMinutes(10))
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    /// <summary>
    /// Order matters: the ids are read before the point tables are dropped, and the columns are
    /// added before any path update runs against them.
    /// </summary>
    protected override void MigrationScript()
    {
        IDbConnection conn = DB.Connection;
        var ballTakeIds = GetTakeIdsWithBallTrajectory(conn);
        var clubTakeIds = GetTakeIdsWithClubTrajectory(conn);

        Log.Model.Info("Add ball/club trajectory file path columns to LaunchMonitorData table.");
        DB.ExecuteNonQuery(SqlToAddFilePathColumnsSql);

        var storageService = new FileStorageService(_applicationPaths);
        var files = new TakeDataFilesService(storageService, FileDeleteHelper.CreateWithoutRetry());
        // These caches are shared by the ball pass and the club pass, so a take with both
        // trajectories looks up its session and student only once.
        var studentSessionInfos = new ConcurrentDictionary<int, StudentSessionInfo>();
        var studentInfos = new ConcurrentDictionary<int, StudentInfo>();

        var takeInfos = new List<TakeInfo>();
        var takeIdToBallTrajectory = new Dictionary<int, IReadOnlyList<BallTrajectoryPoint>>();
        var takeIdToClubTrajectory = new Dictionary<int, IReadOnlyList<ClubTrajectoryPoint>>();
        var start = DateTime.UtcNow;

        // Batches of 100 keep each "in @takeIds" list short, since Dapper expands it into one
        // parameter per id. Points and take rows are loaded for every id in either list.
        foreach (var takeIds in ballTakeIds.Union(clubTakeIds).Batch(100))
        {
            takeIdToBallTrajectory.AddAll(QueryBallTrajectoryForTakes(conn, takeIds));
            takeIdToClubTrajectory.AddAll(QueryClubTrajectoryForTakes(conn, takeIds));
            takeInfos.AddRange(GetTakeInfos(conn, takeIds));
        }

        Log.Model.Debug($"Query ball trajectories took {DateTime.UtcNow - start:g}");
        // The total is the sum of both id lists. Each write loop reports one item per dictionary
        // entry, skipped ones included, so progress moves forward even for takes that produce no
        // file.
        using (var progressMonitor = new SubstepProgressMonitor(this, ballTakeIds.Count + clubTakeIds.Count))
        {
            WriteBallTrajectoryFiles(takeInfos, takeIdToBallTrajectory, conn, studentSessionInfos, studentInfos, files, storageService, progressMonitor);
            WriteClubTrajectoryFiles(takeInfos, takeIdToClubTrajectory, conn, studentSessionInfos, studentInfos, files, storageService, progressMonitor);
        }

        Log.Model.Info("Delete ball/club trajectory tables.");
        DB.ExecuteNonQuery(SqlToDeleteBallAndClubTrajectoryTables);
    }

    /// <summary>
    /// Reading all because write is slow.
    /// </summary>
    private static IList<int> GetTakeIdsWithBallTrajectory(IDbConnection conn)
    {
        // Mapping to int? lets rows with a null LaunchMonitorDataID be read and then dropped.
        // Distinct gives one id per take, however many points it has.
        return conn.Query<int?>(@"
select distinct LaunchMonitorDataID
from [BallTrajectoryPoint];")
                   .Where(x => x.HasValue)
                   .Select(x => x!.Value)
                   .ToList();
    }

    /// <summary>
    /// Reading all because write is slow.
    /// </summary>
    private static IList<int> GetTakeIdsWithClubTrajectory(IDbConnection conn)
    {
        return conn.Query<int?>(@"
select distinct LaunchMonitorDataID
from [ClubTrajectoryPoint];")
                   .Where(x => x.HasValue)
                   .Select(x => x!.Value)
                   .ToList();
    }

    private static List<TakeInfo> GetTakeInfos(IDbConnection conn, IEnumerable<int> takeIds)
    {
        return conn.Query<TakeInfo>(@"select * from Take where TakeID in @takeIds", new { takeIds })
                   .ToList();
    }

    /// <summary>
    /// The LaunchMonitorDataID of a point is used as the take id, the same integer that is matched
    /// against TakeID and HardwareDataID elsewhere. Because of "order by Time", and because GroupBy
    /// keeps source order within a group, each list is in ascending time. For example, rows (take
    /// 7, 0.3), (take 9, 0.2), (take 7, 0.1) give 7 → [0.1, 0.3] and 9 → [0.2]. A take with no rows
    /// gets no key.
    /// </summary>
    private static Dictionary<int, IReadOnlyList<BallTrajectoryPoint>> QueryBallTrajectoryForTakes(IDbConnection conn, IEnumerable<int> takeIds)
    {
        return conn.Query<dynamic>(@"select X, Y, Z, Time, LaunchMonitorDataID as TakeId
from BallTrajectoryPoint
where LaunchMonitorDataID in @takeIds
order by Time;", new { takeIds })
                   .GroupBy(x => (int)x.TakeId, x => new BallTrajectoryPoint(x.Time, x.X, x.Y, x.Z))
                   .ToDictionary(x => x.Key, x => (IReadOnlyList<BallTrajectoryPoint>)x.ToList());
    }

    /// <summary>
    /// The dynamic row is read by property name, so the constructor's argument order (Speed, Time,
    /// X, Y, Z, Offset) does not have to match the column order in the select.
    /// </summary>
    private static Dictionary<int, IReadOnlyList<ClubTrajectoryPoint>> QueryClubTrajectoryForTakes(IDbConnection conn, IEnumerable<int> takeIds)
    {
        return conn.Query<dynamic>(@"select X, Y, Z, Time, Speed, Offset, LaunchMonitorDataID as TakeId
from ClubTrajectoryPoint
where LaunchMonitorDataID in @takeIds
order by Time;", new { takeIds })
                   .GroupBy(x => (int)x.TakeId, x => new ClubTrajectoryPoint(x.Speed, x.Time, x.X, x.Y, x.Z, x.Offset))
                   .ToDictionary(x => x.Key, x => (IReadOnlyList<ClubTrajectoryPoint>)x.ToList());
    }

    /// <summary>
    /// FirstOrDefault returns null when no Student row has this id. The callers then skip the take
    /// with a warning.
    /// </summary>
    private static StudentInfo? QueryStudentInfo(IDbConnection conn, int studentId)
    {
        return conn.Query<StudentInfo>(@"select * from Student where StudentID = @studentId", new { studentId })
                     .FirstOrDefault();
    }

    private static StudentSessionInfo? QueryStudentSession(IDbConnection conn, int studentSessionId)
    {
        return conn.Query<StudentSessionInfo>(@"select * from Session where SessionID = @studentSessionId", new { studentSessionId })
                   .FirstOrDefault();
    }

    /// <summary>
    /// Matches on HardwareDataID using the take id. If no row matches, nothing is updated and no
    /// error is raised.
    /// </summary>
    private static void SaveBallTrajectoryPath(IDbConnection conn, string path, int takeId)
    {
        conn.Query(@"
update LaunchMonitorData
set BallTrajectoryFilePath = @path
where HardwareDataID = @takeId;
", new { path, takeId });
    }

    private void SaveClubTrajectoryPath(IDbConnection conn, string path, int takeId)
    {
        conn.Query(@"
update LaunchMonitorData
set ClubTrajectoryFilePath = @path
where HardwareDataID = @takeId;
", new { path, takeId });
    }

    /// <summary>
    /// If a take id has no matching Take row, First throws. The exception leaves the loop after the
    /// finally block has counted the item.
    /// </summary>
    private void WriteBallTrajectoryFiles(
        IList<TakeInfo> takeInfos,
        IDictionary<int, IReadOnlyList<BallTrajectoryPoint>> takeIdToBallTrajectory,
        IDbConnection conn,
        IDictionary<int, StudentSessionInfo> takeIdToStudentSession,
        IDictionary<int, StudentInfo> studentSessionIdToStudentInfo,
        TakeDataFilesService files,
        FileStorageService storageService,
        SubstepProgressMonitor progress)
    {
        Log.Model.Info($"Write {takeInfos.Count} ball trajectory files.");

        var saveTime = TimeSpan.Zero;
        var writeTime = TimeSpan.Zero;
        var stopwatch = new Stopwatch();

        foreach (var keyValuePair in takeIdToBallTrajectory)
        {
            try
            {
                int takeId = keyValuePair.Key;
                IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints = keyValuePair.Value;
                if (ballTrajectoryPoints.IsEmpty())
                {
                    Log.Model.Warn($"Ball trajectory list empty for take: #{takeId}");
                    continue;
                }

                var takeInfo = takeInfos.First(x => x.TakeID == takeId);
                // The cache is keyed by take id, but the lookup uses the take's SessionID. A
                // missing session only skips this take.
                var studentSession = takeIdToStudentSession.GetOrSet(takeId, () => QueryStudentSession(conn, takeInfo.SessionID));
                if (studentSession == null)
                {
                    Log.Model.Warn($"Student session not found: #{takeInfo.SessionID}");
                    continue;
                }

                // Cached by session id, so takes in the same session reuse one Student query.
                var studentInfo = studentSessionIdToStudentInfo.GetOrSet(studentSession.SessionID, () => QueryStudentInfo(conn, studentSession.StudentID));
                if (studentInfo == null)
                {
                    Log.Model.Warn($"Student not found: #{studentSession.StudentID}");
                    continue;
                }

                stopwatch.Restart();
                // The folder is derived from the student's full name, birth year and session date.
                // The file name comes from the full name and the take date, and the returned path
                // is what gets stored.
                var studentFolder = storageService.GetStudentSessionFolder(studentInfo.FullName, studentInfo.BirthYear, studentSession.Date);
                string path = files.SaveBallTrajectoryToFile(studentFolder, studentInfo.FullName, takeInfo.Date, ballTrajectoryPoints);
                writeTime += stopwatch.Elapsed;

                stopwatch.Restart();
                SaveBallTrajectoryPath(conn, path, takeId);
                saveTime += stopwatch.Elapsed;
            }
            finally
            {
                // The finally block runs on every exit path, including continue and exceptions, so
                // each dictionary entry advances progress exactly once.
                progress.ItemProcessed();
            }
        }
    }

    /// <summary>
    /// Follows the same steps and skip rules as WriteBallTrajectoryFiles, and shares its session
    /// and student caches, so sessions already fetched during the ball pass are reused here.
    /// </summary>
    private void WriteClubTrajectoryFiles(
        IList<TakeInfo> takeInfos,
        Dictionary<int, IReadOnlyList<ClubTrajectoryPoint>> takeIdToClubTrajectory,
        IDbConnection conn,
        IDictionary<int, StudentSessionInfo> takeIdToStudentSession,
        IDictionary<int, StudentInfo> studentSessionIdToStudentInfo,
        TakeDataFilesService files,
        FileStorageService storageService,
        SubstepProgressMonitor progress)
    {
        Log.Model.Info($"Write {takeInfos.Count} club trajectory files.");

        foreach (var keyValuePair in takeIdToClubTrajectory)
        {
            try
            {
                int takeId = keyValuePair.Key;
                IReadOnlyList<ClubTrajectoryPoint> clubTrajectoryPoints = keyValuePair.Value;
                if (clubTrajectoryPoints.IsEmpty())
                {
                    Log.Model.Warn($"Club trajectory list empty for take: #{takeId}");
                    continue;
                }

                var takeInfo = takeInfos.First(x => x.TakeID == takeId);
                var studentSession = takeIdToStudentSession.GetOrSet(takeId, () => QueryStudentSession(conn, takeInfo.SessionID));
                if (studentSession == null)
                {
                    Log.Model.Warn($"Student session not found: #{takeInfo.SessionID}");
                    continue;
                }

                var studentInfo = studentSessionIdToStudentInfo.GetOrSet(studentSession.SessionID, () => QueryStudentInfo(conn, studentSession.StudentID));
                if (studentInfo == null)
                {
                    Log.Model.Warn($"Student not found: #{studentSession.StudentID}");
                    continue;
                }

                var path = files.SaveClubTrajectoryToFile(storageService.GetStudentSessionFolder(studentInfo.FullName, studentInfo.BirthYear, studentSession.Date),
                                                          studentInfo.FullName,
                                                          takeInfo.Date,
                                                          clubTrajectoryPoints);

                // Runs only after the file was written, so a stored path always refers to a file
                // this pass created.
                SaveClubTrajectoryPath(conn, path, takeId);
            }
            finally
            {
                progress.ItemProcessed();
            }
        }
    }

#pragma warning disable S1450 // Private fields only used as local variables in methods should become local variables
    /// <summary>
    /// Both columns are nullable TEXT. Rows whose take is skipped or has no trajectory keep a null
    /// path.
    /// </summary>
    private const string SqlToAddFilePathColumnsSql = @"
ALTER TABLE LaunchMonitorData ADD COLUMN BallTrajectoryFilePath TEXT;
ALTER TABLE LaunchMonitorData ADD COLUMN ClubTrajectoryFilePath TEXT;
";

    /// <summary>
    /// Executed only at the end of MigrationScript. After it runs, the trajectory points exist only
    /// in the written files.
    /// </summary>
    private const string SqlToDeleteBallAndClubTrajectoryTables = @"
DROP TABLE BallTrajectoryPoint;
DROP TABLE ClubTrajectoryPoint;
";
#pragma warning restore S1450 // Private fields only used as local variables in methods should become local variables

    /// <summary>
    /// Filled by Dapper from "select * from Student", matching properties by column name.
    /// </summary>
    private sealed class StudentInfo
    {
        private string FirstName { get; set; } = "";

        private string LastName { get; set; } = "";

        /// <summary>
        /// The trimmed "First Last" string. For example, FirstName "Ann" with an empty LastName
        /// gives "Ann", and two empty names give "".
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim() is { Length: > 0 } text ? text : "";

        public int StudentID { get; set; }

        public string BirthYear { get; set; } = "";
    }

    /// <summary>
    /// Filled from the Session table. Date feeds the folder name, and StudentID leads to the
    /// Student row.
    /// </summary>
    private sealed class StudentSessionInfo
    {
        public DateTime Date { get; set; }

        public int SessionID { get; set; }

        public int StudentID { get; set; }
    }

    /// <summary>
    /// Filled from the Take table. Date is used in the file name, and SessionID leads to the
    /// session lookup.
    /// </summary>
    private sealed class TakeInfo
    {
        public DateTime Date { get; set; }

        public int SessionID { get; set; }

        public int TakeID { get; set; }
    }
}
