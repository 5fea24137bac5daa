/*
 * Moves ball and club trajectory points out of the BallTrajectoryPoint and ClubTrajectoryPoint
 * tables into files on disk, records each file's path on LaunchMonitorData, then drops both
 * tables. MigrationScript first collects the take ids that have points, adds the two path columns,
 * and loads points and Take rows in batches of 100 ids. Two writer methods then find each take's
 * session and student, get a session folder from the storage service, write the file and save its
 * path. Session and student lookups go into two dictionaries shared by both writers, and the
 * tables are dropped only after both writers finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Utilities;
using Dapper;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MoreLinq;
using MotionCatalyst.Logging;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	/// <summary>
	/// Holds the application paths only to construct FileStorageService inside MigrationScript.
	/// </summary>
	internal sealed class MigrationStepTo36 : MigrationStepBase
	{
		private readonly IApplicationPaths _applicationPaths;

		/// <summary>
		/// Both columns are added without NOT NULL, so takes that get no file keep NULL paths.
		/// </summary>
		private const string SqlToAddFilePathColumnsSql = @"
ALTER TABLE LaunchMonitorData ADD COLUMN BallTrajectoryFilePath TEXT;
ALTER TABLE LaunchMonitorData ADD COLUMN ClubTrajectoryFilePath TEXT;
";

		/// <summary>
		/// Runs only at the end of MigrationScript, after every point has been read into memory and
		/// the writers have finished.
		/// </summary>
		private const string SqlToDeleteBallAndClubTrajectoryTables = @"
DROP TABLE BallTrajectoryPoint;
DROP TABLE ClubTrajectoryPoint;
";

		/// <summary>
		/// Dapper maps Take rows onto this by column name from select *; only the id, session id
		/// and date are read.
		/// </summary>
		private sealed class TakeInfo
		{
			public int TakeID { get; set; }
			public int SessionID { get; set; }
			public DateTime Date { get; set; }
		}

		/// <summary>
		/// Filled from the Session row; Date picks the session folder and StudentID leads to the
		/// student.
		/// </summary>
		private sealed class StudentSessionInfo
		{
			public int SessionID { get; set; }
			public int StudentID { get; set; }
			public DateTime Date { get; set; }
		}

		private sealed class StudentInfo
		{
			public string BirthYear { get; set; }

			public string FullName
			{
				get
				{
					// Null parts concatenate as empty strings, so a student with only the last
					// name "Lee" gives " Lee", trimmed to "Lee", and two missing names give "".
					string name = (FirstName + " " + LastName).Trim();
					return string.IsNullOrWhiteSpace(name) ? "" : name;
				}
			}

			private string FirstName { get; set; }
			private string LastName { get; set; }

			public int StudentID { get; set; }
		}

		/// <summary>
		/// The null check throws at construction, so a missing paths service fails before any
		/// schema change.
		/// </summary>
		public MigrationStepTo36(NativeDB db, IApplicationPaths applicationPaths) : base(db, 35,
			TimeSpan.FromMinutes(10))
		{
			_applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
		}

		protected override void MigrationScript()
		{
			IDbConnection conn = DB.Connection;

			// Both id lists are read before the schema changes and also set the progress total
			// below.
			IList<int> takeIdsWithBallTrajectory = GetTakeIdsWithBallTrajectory(conn);
			IList<int> takeIdsWithClubTrajectory = GetTakeIdsWithClubTrajectory(conn);
			
			Log.Model.Info("Add ball/club trajectory file path columns to LaunchMonitorData table.");
			DB.ExecuteNonQuery(SqlToAddFilePathColumnsSql);
			
			var fileStorageService = new FileStorageService(_applicationPaths);
			var takeDataFilesService = new TakeDataFilesService(fileStorageService, FileDeleteHelper.CreateWithoutRetry());

			// Handed to both writers, so the club pass reads the same session and student maps
			// that the ball pass filled through GetOrSet.
			var takeIdToSession = new ConcurrentDictionary<int, StudentSessionInfo>();
			var sessionIdToStudent = new ConcurrentDictionary<int, StudentInfo>();

			IList<TakeInfo> takeInfos = new List<TakeInfo>();
			var takeIdToBallTrajectory = new Dictionary<int, IReadOnlyList<BallTrajectoryPoint>>();
			var takeIdToClubTrajectory = new Dictionary<int, IReadOnlyList<ClubTrajectoryPoint>>();
			
			DateTime before = DateTime.UtcNow;
			
			// Union drops ids that have both kinds of points, and MoreLinq Batch splits the rest
			// into chunks of 100, e.g. 250 ids give queries for 100, 100 and 50 ids; no id
			// repeats, so batch results never share a key.
			foreach (var batch in takeIdsWithBallTrajectory.Union(takeIdsWithClubTrajectory).Batch(100))
			{
				AddAll(takeIdToBallTrajectory, QueryBallTrajectoryForTakes(conn, batch));
				AddAll(takeIdToClubTrajectory, QueryClubTrajectoryForTakes(conn, batch));
				takeInfos.AddRange(GetTakeInfos(conn, batch));
			}
			
			Log.Model.Debug($"Query ball trajectories took {DateTime.UtcNow - before:g}");

			// A take with both ball and club points adds two to the total, one for each writer
			// pass.
			using (var progress = new SubstepProgressMonitor(this, takeIdsWithBallTrajectory.Count + takeIdsWithClubTrajectory.Count))
			{
				WriteBallTrajectoryFiles(takeInfos, takeIdToBallTrajectory, conn, takeIdToSession, sessionIdToStudent, takeDataFilesService, fileStorageService, progress);
				WriteClubTrajectoryFiles(takeInfos, takeIdToClubTrajectory, conn, takeIdToSession, sessionIdToStudent, takeDataFilesService, fileStorageService, progress);
			}

			Log.Model.Info("Delete ball/club trajectory tables.");
			// Reached only if neither writer throws; an exception from a writer leaves both tables
			// in place.
			DB.ExecuteNonQuery(SqlToDeleteBallAndClubTrajectoryTables);
		}

		/// <summary>
		/// Casting to the collection of pairs lets the AddAll extension copy a whole batch result
		/// into the accumulated map.
		/// </summary>
		private static void AddAll<TKey, TValue>(IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			((ICollection<KeyValuePair<TKey, TValue>>) target).AddAll(items);
		}

		/// <summary>
		/// Reading int? lets rows with a NULL LaunchMonitorDataID be filtered out instead of
		/// failing the conversion; distinct gives one id per take.
		/// </summary>
		private static IList<int> GetTakeIdsWithBallTrajectory(IDbConnection conn)
		{
			return conn
				.Query<int?>(@"
select distinct LaunchMonitorDataID
from [BallTrajectoryPoint];")
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.ToList()
			;
		}

		private static IList<int> GetTakeIdsWithClubTrajectory(IDbConnection conn)
		{
			return conn
				.Query<int?>(@"
select distinct LaunchMonitorDataID
from [ClubTrajectoryPoint];")
				.Where(x => x.HasValue)
				.Select(x => x.Value)
				.ToList()
			;
		}

		private static List<TakeInfo> GetTakeInfos(IDbConnection conn, IEnumerable<int> takeIds)
		{
			return conn
			       .Query<TakeInfo>("select * from Take where TakeID in @takeIds",
				       new { takeIds })
			       .ToList();
		}

		/// <summary>
		/// The SQL order by Time carries into each group because GroupBy keeps source order, so
		/// every take's list is in time order; rows are dynamic, so TakeId is cast to int.
		/// </summary>
		private static Dictionary<int, IReadOnlyList<BallTrajectoryPoint>> QueryBallTrajectoryForTakes(
			IDbConnection conn, IEnumerable<int> takeIds)
		{
			return conn
				.Query(@"select X, Y, Z, Time, LaunchMonitorDataID as TakeId
from BallTrajectoryPoint
where LaunchMonitorDataID in @takeIds
order by Time;",
					new { takeIds })
				.GroupBy(x => (int) x.TakeId, x => (BallTrajectoryPoint) new BallTrajectoryPoint(x.Time, x.X, x.Y, x.Z))
				.ToDictionary(x => x.Key, x => (IReadOnlyList<BallTrajectoryPoint>) x.ToList());
		}

		/// <summary>
		/// Same shape as the ball query with Speed and Offset added; the constructor takes speed
		/// first and offset last.
		/// </summary>
		private static Dictionary<int, IReadOnlyList<ClubTrajectoryPoint>> QueryClubTrajectoryForTakes(
			IDbConnection conn, IEnumerable<int> takeIds)
		{
			return conn
				.Query(@"select X, Y, Z, Time, Speed, Offset, LaunchMonitorDataID as TakeId
from ClubTrajectoryPoint
where LaunchMonitorDataID in @takeIds
order by Time;",
					new { takeIds })
				.GroupBy(x => (int) x.TakeId, x => (ClubTrajectoryPoint) new ClubTrajectoryPoint(x.Speed, x.Time, x.X, x.Y, x.Z, x.Offset))
				.ToDictionary(x => x.Key, x => (IReadOnlyList<ClubTrajectoryPoint>) x.ToList());
		}

		/// <summary>
		/// Returns null when no Student row matches, which the writers log and skip.
		/// </summary>
		private static StudentInfo QueryStudentInfo(IDbConnection conn, int studentId)
		{
			StudentInfo studentInfo = conn
				.Query<StudentInfo>("select * from Student where StudentID = @studentId",
					new {studentId})
				.FirstOrDefault();
			return studentInfo;
		}

		/// <summary>
		/// Returns null when the session id has no row.
		/// </summary>
		private static StudentSessionInfo QueryStudentSession(IDbConnection conn, int studentSessionId)
		{
			StudentSessionInfo studentSessionInfo = conn
				.Query<StudentSessionInfo>("select * from Session where SessionID = @studentSessionId",
					new {studentSessionId})
				.FirstOrDefault();
			return studentSessionInfo;
		}

		/// <summary>
		/// Sets the path on the LaunchMonitorData row whose HardwareDataID equals the take id; with
		/// no such row nothing changes.
		/// </summary>
		private static void SaveBallTrajectoryPath(IDbConnection conn, string path, int takeId)
		{
			conn
				.Query(@"
update LaunchMonitorData
set BallTrajectoryFilePath = @path
where HardwareDataID = @takeId;
",
					new { path, takeId });
		}

		private void SaveClubTrajectoryPath(IDbConnection conn, string path, int takeId)
		{
			conn
				.Query(@"
update LaunchMonitorData
set ClubTrajectoryFilePath = @path
where HardwareDataID = @takeId;
",
					new { path, takeId });
		}

		/// <summary>
		/// Visits every take that has ball points; each entry counts one progress item whatever
		/// happens to it.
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
			
			foreach (var pair in takeIdToBallTrajectory)
			{
				try
				{
					int takeId = pair.Key;
					IReadOnlyList<BallTrajectoryPoint> ballTrajectoryPoints = pair.Value;

					// An empty list gets a warning and no file or path.
					if (ballTrajectoryPoints.IsEmpty())
					{
						Log.Model.Warn("Ball trajectory list empty for take: #" + takeId);
						continue;
					}

					// First throws when the take id has no Take row; nothing catches it, so the
					// migration stops before the tables are dropped.
					TakeInfo take = takeInfos.First(x => x.TakeID == takeId);

					// Sessions are cached by take id, not by session id.
					StudentSessionInfo studentSession =
						takeIdToStudentSession.GetOrSet(takeId, () => QueryStudentSession(conn, take.SessionID));
					if (studentSession == null)
					{
						Log.Model.Warn("Student session not found: #" + take.SessionID);
						continue;
					}
					
					// Students are cached by session id, so takes in one session share one student
					// lookup.
					StudentInfo studentInfo = studentSessionIdToStudentInfo.GetOrSet(studentSession.SessionID,
						() => QueryStudentInfo(conn, studentSession.StudentID));
					
					if (studentInfo == null)
					{
						Log.Model.Warn("Student not found: #" + studentSession.StudentID);
						continue;
					}
					
					// 1. Write ball trajectory to the file system.
					DirectoryInfo studentSessionFolder =
						storageService.GetStudentSessionFolder(studentInfo.FullName, studentInfo.BirthYear,
							studentSession.Date);
					string ballTrajectoryFilePath = files.SaveBallTrajectoryToFile(
						studentSessionFolder, studentInfo.FullName, take.Date, ballTrajectoryPoints);

					// 2. Store the path of the created file in database
					SaveBallTrajectoryPath(conn, ballTrajectoryFilePath, takeId);
				}
				finally
				{
					// Counting in finally keeps progress moving for skipped takes and when an
					// exception leaves the loop.
					progress.ItemProcessed();
				}
			}
		}

		/// <summary>
		/// Mirrors WriteBallTrajectoryFiles for club points, reading the caches the ball pass
		/// filled.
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

			foreach (var pair in takeIdToClubTrajectory)
			{
				try
				{
					int takeId = pair.Key;
					IReadOnlyList<ClubTrajectoryPoint> clubTrajectoryPoints = pair.Value;

					if (clubTrajectoryPoints.IsEmpty())
					{
						Log.Model.Warn("Club trajectory list empty for take: #" + takeId);
						continue;
					}

					TakeInfo take = takeInfos.First(x => x.TakeID == takeId);

					StudentSessionInfo studentSession =
						takeIdToStudentSession.GetOrSet(takeId, () => QueryStudentSession(conn, take.SessionID));
					if (studentSession == null)
					{
						Log.Model.Warn("Student session not found: #" + take.SessionID);
						continue;
					}

					StudentInfo studentInfo = studentSessionIdToStudentInfo.GetOrSet(studentSession.SessionID,
						() => QueryStudentInfo(conn, studentSession.StudentID));

					if (studentInfo == null)
					{
						Log.Model.Warn("Student not found: #" + studentSession.StudentID);
						continue;
					}

					// 1. Write club trajectory to the file system.
					DirectoryInfo studentSessionFolder =
						storageService.GetStudentSessionFolder(studentInfo.FullName, studentInfo.BirthYear,
							studentSession.Date);
					// Holds the club file path returned by SaveClubTrajectoryToFile, which is
					// stored in ClubTrajectoryFilePath.
					string ballTrajectoryFilePath = files.SaveClubTrajectoryToFile(
						studentSessionFolder, studentInfo.FullName, take.Date, clubTrajectoryPoints);

					// 2. Store the path of the created file in database
					SaveClubTrajectoryPath(conn, ballTrajectoryFilePath, takeId);
				}
				finally
				{
					progress.ItemProcessed();
				}
			}
		}
	}
}
