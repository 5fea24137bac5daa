/*
 * Builds a fresh database file at the given path with the version 17 schema and fills it with
 * generated test data. CreateDatabaseV17 deletes any existing file and runs the schema script from
 * GetStructureSQL. In one transaction it adds the version row, a club and an instructor, then in a
 * second transaction it adds students with their sessions and takes. AddTakes drives the per-take
 * helpers, which share the instance ID counters, so every helper must run before _takeID is
 * incremented at the end of the take loop. Errors are only written to the console, and both
 * outcomes end by waiting for a key press.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Threading;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common.Utilities;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.ModelInterfaces.WithDataInterface;
using TelnoRen.Utilities;
using DateTimeExtensions = TelnoRen.Utilities.DateTimeExtensions;

namespace TelnoRen.Model.Persistence.DB.Migration
{
	/// <summary>
	/// The ID counters below are never reset, so a second CreateDatabaseV17 call on the same
	/// instance continues numbering where the first one stopped.
	/// </summary>
	public class DummyDatabaseFactory
	{
		/// <summary>
		/// Five students with 5 sessions of 5 takes each give 25 sessions and 125 takes in total.
		/// </summary>
		private const int TakesPerSession = 5;
		private const int SessionsPerStudent = 5;

		/// <summary>
		/// Next IDs for Take, Session, VideoClip and PressureData_Samples rows. They start at 1 and
		/// only grow, so IDs stay unique across all students and satisfy each table's primary key.
		/// </summary>
		private int _takeID = 1;
		private int _sessionID = 1;
		private int _videoClipID = 1;
		private int _ppSampleID = 1;

		public DummyDatabaseFactory()
		{
		}

		public void CreateDatabaseV17(string dbFilepath)
		{
			// Any existing file is deleted first because the schema script uses plain CREATE
			// TABLE, which would fail on tables that already exist.
			var fi = new FileInfo(dbFilepath);
			try
			{
			    if (fi.Exists)
			        fi.Delete();

			    using (var db = new NativeDB())
				{
					db.Connect(TelnoRenDB.GetDataSourceStr(dbFilepath, false, false, false));
					// The schema and fixed seed rows are committed before any student data, so
					// club 1 and instructor 1 exist before the rows that refer to them by ID.
					using (var transaction = db.GetTransaction())
					{
						db.ExecuteNonQuery(GetStructureSQL());
						db.ExecuteNonQuery("INSERT INTO DatabaseInfo (DatabaseInfoID, Version) VALUES(1,17);");
						db.ExecuteNonQuery("INSERT INTO Club (ClubID,Type,Name) VALUES (1,7,'Default');");
						db.ExecuteNonQuery("INSERT INTO Instructor (InstructorID,FirstName,LastName,Username,Password) VALUES (1,'instructor0',NULL,'username0','5425AB89A474ED3C04982822B9C52251');");
						transaction.Commit();
					}

					using (var transaction = db.GetTransaction())
					{
						var names = new[]
						            	{
						            		"Anna Berg",
						            		"Erik Dahl",
						            		"Lars Moe",
						            		"Nina Lund",
						            		"Per Holm",
						            	};
						// Each StudentID is the 1-based position of the name in the list, so the
						// first name becomes StudentID 1.
						var idx = 0;
						foreach (var n in names)
						{
							var sb = new StringBuilder();
							var id = ++idx;
							AddStudent(db, id, n);
							// AddTakes uses the shared counters, so the second student's sessions
							// start at SessionID 6 and its takes start at TakeID 26.
							AddTakes(db, id, SessionsPerStudent, TakesPerSession);

							db.ExecuteNonQuery(sb.ToString());
						}

						transaction.Commit();
					}
					db.Close();
					Console.WriteLine("Successfully created DB.");
				}
			}
			catch (Exception ex)
			{
				// Any failure is printed and swallowed, so callers never see an exception from
				// this method.
				Console.WriteLine(ex);
			}
			Console.Write("\nPress any key to continue:");
			// Blocks until a key is pressed, which needs an interactive console.
			Console.ReadKey(true);
		}

		/// <summary>
		/// Splits the display name on spaces into first and last name. The name must contain at
		/// least one space or names[1] throws, and any parts after the second are dropped. Every
		/// other column gets a fixed placeholder value, with InstructorID 1.
		/// </summary>
		private static void AddStudent(NativeDB db, int studentID, string studentName)
		{
			Console.WriteLine("Adding student: " + studentName);
			var names = studentName.Split(' ');
			db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
			                                 "Student (StudentID,Address,Address2,Address3,FirstName,LastName,BirthYear,Handicap,Phone,Email,Info,IsLinks,InstructorID)\r\n" +
			                                 "VALUES ({0},'Address1','Address2','Address3','{1}','{2}','03/15/1984',11,12345678,'test@test.com','Some info',0,1);",
			                                 studentID, names[0], names[1]));
		}


		/// <summary>
		/// Inserts sessions × takes takes for one student, numbering them from the shared counters
		/// rather than from the loop indexes.
		/// </summary>
		private void AddTakes(NativeDB db, int studentID, int sessions, int takes)
		{
			var date = new DateTime(2009, 4, 24, 14, 15, 04);
			for (var s = 0; s < sessions; s++)
			{
				// Each session's date comes from the global session counter, so SessionID 3 is
				// dated three days after the base time no matter which student it belongs to.
				var sessionDate = (date + TimeSpan.FromDays(_sessionID));
				// The milliseconds are a literal 000, the same format used for the take dates
				// below.
				var sessionDateStr = sessionDate.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'000");
				db.ExecuteNonQuery(string.Format("INSERT INTO Session (SessionID,Date,Name,StudentID) VALUES({0},'{1}',NULL,{2});", _sessionID, sessionDateStr, studentID));
				var d = sessionDate;
				// Each take is one minute after the previous one, and the first take is one minute
				// after its session time.
				for (var t = 0; t < takes; t++)
				{
					// The take, hardware data, force plate, pressure and launch monitor rows all
					// share this one ID, which is what ties the rows of one take together.
					var hwID = _takeID;
					d += TimeSpan.FromMinutes(1);
					db.ExecuteNonQuery(string.Format("INSERT INTO AnalysisData (TakeID) VALUES ({0});", _takeID));
					db.ExecuteNonQuery(string.Format("INSERT INTO HardwareData (HardwareDataID,IsLinks) VALUES ({0},0);", hwID));
					db.ExecuteNonQuery(string.Format("INSERT INTO PressureData (HardwareDataID) VALUES ({0});", hwID));
					db.ExecuteNonQuery(string.Format("INSERT INTO ForcePlateData (ForcePlateDataID,PersonWeight,Count,ForcePlateType) VALUES ({0},83,500,0);", hwID));
					db.ExecuteNonQuery(string.Format("INSERT INTO LaunchMonitorData (HardwareDataID,ImpactTime,DeviceTypeEnum) VALUES ({0},0,3);", hwID));
					db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
													 "StrokeConditions (LaunchMonitorDataID,PlayerName,PlayerID,CourseName,Hole,BallName,ClubName) \r\n" +
													 "VALUES ({0},'N/A',0,'N/A',0,'N/A','N/A');", hwID));
					// Only some StrokeData columns are set, and the rest stay NULL.
					db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
					                                 "StrokeData (LaunchMonitorDataID,LaunchDataClubSpeed,LaunchDataBallSpeed,LaunchDataSmashFactor,LaunchDataBallHorizontalAngle,LaunchDataBallVerticalAngle,LaunchDataSpinRate,LandingFlatImpactTime,LandingFlatImpactCarry,LandingFlatImpactSide,LandingTotalCarry) \r\n" +
													 "VALUES ({0},40.439,49.871,1.2332,-1.449,25.311,4178.5,0.398,156.017,0.652,159.522);", hwID));
					db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
					                                 "Take (TakeID,Favorite,Comment,Date,TakeTypeEnum,Rating,SessionID,ClubID) \r\n" +
					                                 "VALUES ({0},0,'Some comments','{1}',0,0,{2},1);", _takeID, d.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'000"), _sessionID));

					AddDummyFPData(db, hwID);
					AddDummyPPData(db, hwID);

					// These phase rows read _takeID directly, so they must be added before _takeID
					// is incremented below. Swing phases 0 to 7 must differ because
					// (AnalysisDataID, SwingPhase) is the primary key.
					AddAnalysisDataPhaseInfo(db, "0,1907", 0);
					AddAnalysisDataPhaseInfo(db, "1907,2713", 1);
					AddAnalysisDataPhaseInfo(db, "2713,2948", 2);
					AddAnalysisDataPhaseInfo(db, "2948,3600", 3);
					AddAnalysisDataPhaseInfo(db, "3600,60000", 4);
					AddAnalysisDataPhaseInfo(db, "0,60000", 5);
					AddAnalysisDataPhaseInfo(db, "0,2948", 6);
					AddAnalysisDataPhaseInfo(db, "2948,60000", 7);

					// Each take gets four clips and only the first is marked primary, so 125 takes
					// give VideoClipIDs 1 to 500.
					AddVideoClip(db, hwID, "Cam1", "Sample Golfer - 2009 10 29 150443 Camera 1.avi", "ClipCamera 1thumb.png", true);
					AddVideoClip(db, hwID, "Cam2", "Sample Golfer - 2009 10 29 150442 Camera 2.avi", "ClipCamera 2thumb.png", false);
					AddVideoClip(db, hwID, "Cam3", "Sample Golfer - 2009 10 29 150442 Camera 3.avi", "ClipCamera 3thumb.png", false);
					AddVideoClip(db, hwID, "Cam4", "Sample Golfer - 2009 10 29 150443 Camera 1.avi", "ClipCamera 4thumb.png", false);

					// Advanced only after all the rows for this take, since the helpers above read
					// its current value.
					_takeID++;
				}
				_sessionID++;
			}
		}

		private void AddVideoClip(NativeDB db, int hwID, string angleName, string clipFilename, string thumbFilename, bool isPrimary)
		{
			// The paths are built from a fixed network folder and stored only as text. No file is
			// read or checked here.
			var videoClipsPath = @"\\fileserver.example\Developers\Takes\Video\DB Migration Test Videoclips\";
			var videoPath = Path.Combine(videoClipsPath, clipFilename);
			var thumbPath = Path.Combine(videoClipsPath, thumbFilename);
			// _videoClipID++ passes the current value and then advances it, so each clip gets a
			// fresh ID.
			db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
			                                 "VideoClip (VideoClipID,Name,VideoFilePath,ThumbnailFilePath,IsPrimaryClip,HardwareDataID) \r\n" +
											 "VALUES ({0},'{1}','{2}','{3}',{4},{5});",
											 _videoClipID++, angleName, videoPath, thumbPath, isPrimary ? 1 : 0, hwID));
		}

		/// <summary>
		/// Uses _takeID instead of a parameter, so the row belongs to whichever take AddTakes is
		/// building at that moment.
		/// </summary>
		private void AddAnalysisDataPhaseInfo(NativeDB db, string timeInterval, int swingPhase)
		{
			db.ExecuteNonQuery(string.Format("INSERT INTO \r\n" +
			                                 "AnalysisData_PhaseInfo (AnalysisDataID,TimeInterval,SwingPhase) \r\n" +
											 "VALUES ({0},'{1}',{2});", _takeID, timeInterval, swingPhase));
		}

		/// <summary>
		/// Builds one text vector of 500 lines (i = 0, 10, …, 4990), each holding a sample index
		/// and a fixed weight, which matches Count 500 in ForcePlateData. The same text is then
		/// stored for channels 2 to 8.
		/// </summary>
		private static void AddDummyFPData(NativeDB db, int hwID)
		{
			var dummyFPData = new StringBuilder();
			for (var i = 0; i < 5000; i += 10)
			{
				dummyFPData.AppendLine(i + "\t25.96 kg");
			}
			for (var channel = 2; channel <= 8; channel++)
			{
				// The seven rows for a take share ChannelDataID = hwID and differ only in Channel,
				// and the two together form the primary key.
				db.ExecuteNonQuery(string.Format("INSERT INTO ForcePlateData_ChannelData (ChannelDataID,DataVector,Channel) VALUES ({0},'{1}',{2});", hwID, dummyFPData, channel));
			}
		}

		/// <summary>
		/// Fills a 32×32 grid with one constant value and serializes it once with BinaryFormatter.
		/// Those same bytes are then stored in every pressure sample of the take.
		/// </summary>
		private void AddDummyPPData(NativeDB db, int hwID)
		{
			var dummyPPData = new int[32, 32];
			for (var i = 0; i < dummyPPData.GetLength(0); i++)
			{
				for (var j = 0; j < dummyPPData.GetLength(1); j++)
				{
					dummyPPData[i, j] = 1337;
				}
			}
            var dummyPPDataStream = new MemoryStream();
			var bformatter = new BinaryFormatter();
			bformatter.Serialize(dummyPPDataStream, dummyPPData);

			// Timestamps run 0, 470000, … up to 49820000, the last value below 50000000. That
			// gives 107 samples per take and 13375 across 125 takes.
			for (var ts = 0L; ts < 0 + 1000*50000; ts += 470000)
			{
                var sql = string.Format("INSERT INTO PressureData_Samples \r\n" +
                                            "(PressureSampleID,TimeStamp,Data,CellSpacingMetersX,CellSpacingMetersY,PressureDataID)\r\n" +
                                            "VALUES ({0},{1},@data,0.0253,0.0143,{2});", _ppSampleID, ts, hwID);
                // The blob is passed as a typed binary @data parameter instead of being formatted
                // into the SQL text like the other values.
                db.ExecuteUsingNewCommand(cmd =>
                                              {
                                                  cmd.CommandText = sql;
                                                  cmd.Parameters.Add("@data", System.Data.DbType.Binary).Value = dummyPPDataStream.ToArray();
                                                  cmd.ExecuteNonQuery();
                                              });
			    // Incremented per sample rather than per take, so sample IDs stay unique across
			    // every take.
			    _ppSampleID++;
			}
		}

	    /// <summary>
	    /// Returns the whole version 17 schema as one script of CREATE TABLE and CREATE INDEX
	    /// statements, which is passed in a single ExecuteNonQuery call. No foreign keys are
	    /// declared, so the ID links between tables are kept only by the insert code above.
	    /// </summary>
	    private static string GetStructureSQL()
	    {
            return "CREATE TABLE StrokeData (LaunchMonitorDataID INTEGER not null, LaunchDataClubSpeed NUMERIC, LaunchDataBallSpeed NUMERIC, LaunchDataSmashFactor NUMERIC, LaunchDataBallHorizontalAngle NUMERIC, LaunchDataBallVerticalAngle NUMERIC, LaunchDataDynamicLoft NUMERIC, LaunchDataFaceAngle NUMERIC, LaunchDataSpinRate NUMERIC, LaunchDataSpinAxisHorizontal NUMERIC, LaunchDataSpinAxisVertical NUMERIC, LaunchDataClubPath NUMERIC, LaunchDataAttackAngle NUMERIC, LaunchDataSwingPlaneHorizontal NUMERIC, LaunchDataSwingPlaneVertical NUMERIC, LandingLastMeasuredValid INTEGER, LandingLastMeasuredTime NUMERIC, LandingLastMeasuredCarry NUMERIC, LandingLastMeasuredSide NUMERIC, LandingLastMeasuredHorizontalAngle NUMERIC, LandingLastMeasuredVerticalAngle NUMERIC, LandingLastMeasuredSpeed NUMERIC, LandingFlatImpactValid INTEGER, LandingFlatImpactTime NUMERIC, LandingFlatImpactCarry NUMERIC, LandingFlatImpactSide NUMERIC, LandingFlatImpactHorizontalAngle NUMERIC, LandingFlatImpactVerticalAngle NUMERIC, LandingFlatImpactSpeed NUMERIC, LandingTotalValid INTEGER, LandingTotalTime NUMERIC, LandingTotalCarry NUMERIC, LandingTotalSide NUMERIC, LandingTotalHorizontalAngle NUMERIC, LandingTotalVerticalAngle NUMERIC, LandingTotalSpeed NUMERIC, primary key (LaunchMonitorDataID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE PressureData_Samples (PressureSampleID  integer not null, TimeStamp INTEGER, Data BLOB, CellSpacingMetersX NUMERIC, CellSpacingMetersY NUMERIC, PressureDataID INTEGER, primary key (PressureSampleID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Take (TakeID  integer not null, Favorite INTEGER, Comment TEXT, Date DATETIME, TakeTypeEnum INTEGER, Rating INTEGER, SessionID INTEGER, ClubID INTEGER, primary key (TakeID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE ForcePlateData (ForcePlateDataID INTEGER not null, PersonWeight NUMERIC, Count INTEGER, ForcePlateType INTEGER, primary key (ForcePlateDataID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE ForcePlateData_ChannelData (ChannelDataID INTEGER not null, DataVector TEXT, Channel INTEGER not null, primary key (ChannelDataID, Channel));\r\n" +
                   "\r\n" +
                   "CREATE TABLE StrokeConditions (LaunchMonitorDataID INTEGER not null, PlayerName TEXT, PlayerID INTEGER, CourseName TEXT, Hole INTEGER, BallName TEXT, ClubName TEXT, primary key (LaunchMonitorDataID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE DatabaseInfo (DatabaseInfoID  integer not null, Version INTEGER, primary key (DatabaseInfoID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Session (SessionID  integer not null, Date DATETIME, Name TEXT, StudentID INTEGER, primary key (SessionID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Facility (FacilityID  integer not null, FacilityOwnerName TEXT, Address1 TEXT, Address2 TEXT, Address3 TEXT, Phone TEXT, Fax TEXT, Email TEXT, Website TEXT, primary key (FacilityID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE LaunchMonitorData (HardwareDataID INTEGER not null, ImpactTime INTEGER, DeviceTypeEnum INTEGER, primary key (HardwareDataID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE HardwareData (HardwareDataID INTEGER not null, IsLinks INTEGER, primary key (HardwareDataID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE VideoClip (VideoClipID  integer not null, Name TEXT, VideoFilePath TEXT, ThumbnailFilePath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Instructor (InstructorID  integer not null, FirstName TEXT, LastName TEXT, Username TEXT, PhoneNumber TEXT, Email TEXT, HomePage TEXT, Password TEXT, Facility INTEGER, primary key (InstructorID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Club (ClubID  integer not null, Type INTEGER, Name TEXT, primary key (ClubID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE Student (StudentID  integer not null, Address2 TEXT, Address3 TEXT, FirstName TEXT, LastName TEXT, BirthYear TEXT, Handicap TEXT, Phone TEXT, Email TEXT, Address TEXT, Info TEXT, IsLinks INTEGER, InstructorID INTEGER, primary key (StudentID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE AnalysisData (TakeID INTEGER not null, primary key (TakeID));\r\n" +
                   "\r\n" +
                   "CREATE TABLE AnalysisData_PhaseInfo (AnalysisDataID INTEGER not null, TimeInterval TEXT, SwingPhase INTEGER not null, primary key (AnalysisDataID, SwingPhase));\r\n" +
                   "\r\n" +
                   "CREATE TABLE PressureData (HardwareDataID INTEGER not null, primary key (HardwareDataID));\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_AnalysisData ON AnalysisData(TakeID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_AnalysisData_PhaseInfo ON AnalysisData_PhaseInfo(AnalysisDataID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_Club ON Club(ClubID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_Facility ON Facility(FacilityID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_ForcePlateData ON ForcePlateData(ForcePlateDataID, ForcePlateType);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_ForcePlateData_ChannelData ON ForcePlateData_ChannelData(ChannelDataID, Channel);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_HardwareData ON HardwareData(HardwareDataID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_LaunchMonitorData ON LaunchMonitorData(HardwareDataID, DeviceTypeEnum);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_PressureData ON PressureData(HardwareDataID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_PressureData_Samples ON PressureData_Samples(PressureSampleID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_Session ON Session(SessionID, StudentID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_StrokeConditions ON StrokeConditions(LaunchMonitorDataID, PlayerID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_StrokeData ON StrokeData(LaunchMonitorDataID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_Student ON Student(StudentID, IsLinks, InstructorID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_Take ON Take(TakeID, Favorite, TakeTypeEnum, Rating, SessionID);\r\n" +
                   "\r\n" +
                   "CREATE INDEX IDX_VideoClip ON VideoClip(VideoClipID, HardwareDataID, IsPrimaryClip);\r\n" +
                   "\r\n";
	    }
	}
}
