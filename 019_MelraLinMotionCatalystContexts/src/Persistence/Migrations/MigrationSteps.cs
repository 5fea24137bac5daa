/*
 * Defines a chain of schema migration steps for the application's SQLite database. Each step is a
 * sealed class whose constructor passes the NativeDB and the number one below the step in its name
 * to its base class. Most steps derive from MigrationSimpleStep and hand it a fixed SQL script.
 * MigrationStepTo47 and MigrationStepTo48 derive from MigrationStepBase and override
 * MigrationScript to run several statements with checks between them. Steps 47 and 48 work as a
 * pair: the first sets retired columns to NULL, and the second rewrites the stored table
 * definitions so those columns can only ever hold NULL. Later scripts rely on tables and columns
 * created by earlier ones, so the steps have to run in ascending order.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
  /// <summary>
  /// Clears retired columns in Student and Instructor, plus Instructor.Facility and its lookup
  /// table when that column exists.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  internal sealed class MigrationStepTo47 : MigrationStepBase
  {
    /// <summary>
    /// Empties the columns that MigrationStepTo48 later constrains with CHECK(... IS NULL), so
    /// every existing row already satisfies those constraints.
    /// </summary>
    private const string SQL = @"UPDATE Student SET Info=NULL;
UPDATE Instructor SET Email=NULL, LastName=NULL, PhoneNumber=NULL;";
    /// <summary>
    /// Passes 46 to the base class, one below the step number 47.
    /// </summary>
    public MigrationStepTo47(NativeDB db) : base (db, 46)
    {
    }

    /// <summary>
    /// Runs the unconditional clearing first, then the Facility part only on databases whose
    /// Instructor table still has that column.
    /// </summary>
    protected override void MigrationScript()
    {
      DB.ExecuteNonQuery(SQL);
      // Instructor.Facility as "1st level user field" was deprecated in favor of User Fields functionality
      // and relevant service removed from the code base,
      // however schema needs to stay with certain restrictions (c.f. MigrationStepTo48)
      if(DB.CheckIfColumnExists("Instructor", "Facility", null))
      {
        // Nulls every Facility reference before dropping the Facility table, so no row is left
        // pointing at a table that no longer exists.
        DB.ExecuteNonQuery("UPDATE Instructor SET Facility = NULL;DROP TABLE Facility;");
      }
    }
  }

  /// <summary>
  /// It is <b>NOT</b> recommended change content of the columns <em>Student.Info</em>, <em>Instructor.Email</em>,
  /// <em>Instructor.PhoneNumber</em>, <em>Instructor.LastName</em> and <em>Instructor.Facility</em>.
  /// 
  /// <br/>
  /// These columns were deprecated. MigrationStepTo47 prepopulated them with NULL
  /// and due to "invalid main.sqlite header" (certain versions of SQLite only, e.g. 3.37.2 and c.f.
  /// https://www.sqlite.org/matrix/lang_droptable.html#currently_listed_as_known_bugs) we can't just drop columns, because
  /// "PRAGMA integrity_check;" yields "row N missing from index sqlite_autoindex_<em>table</em>_1|18" (where N sequential number in a table)
  /// <br/>
  /// For avoid overexploded schema, we decided to redefine these columns as expression constraints instead of
  /// dropping them.
  ///
  /// <br/>
  /// There is a risk if user will execute something like "SELECT sql FROM SQLITE_MASTER;" and will see previous schema on the screen,
  /// but that's not our problem as long as behavior of the app is consistent.<br/>
  /// aka "Please do not touch!!!"
  /// </summary>
  internal sealed class MigrationStepTo48 : MigrationStepBase
  {
    /// <summary>
    /// Passes 47 to the base class, one below the step number 48.
    /// </summary>
    public MigrationStepTo48(NativeDB db) : base (db, 47)
    {

    }

    /// <summary>
    /// Reads the stored CREATE TABLE text, renames the retired columns in that text, writes it back
    /// with writable_schema on, bumps schema_version so connections reload the schema, and then
    /// verifies the result with integrity_check.
    /// </summary>
    protected override void MigrationScript()
    {
      // Captured before any edit because the new schema_version must be strictly greater than the
      // old one.
      long schemaVersion = (long) DB.ExecuteScalar("PRAGMA schema_version;");
      // The lookup keeps the column's position and type, and only its name and a NULL-only
      // constraint change.
      string tableStudent = GetTableDefinition("Student");
      // String.Replace needs this exact text, including the leading space. If the definition does
      // not contain it, the string is returned unchanged and the column keeps its name.
      tableStudent = tableStudent.Replace(" Info TEXT", " NotUsed1 TEXT CHECK(NotUsed1 IS NULL)");
      string tableInstructor = GetTableDefinition("Instructor");
      // Each Replace acts on the result of the previous one, so the three Instructor renames build
      // up in the same string.
      tableInstructor = tableInstructor.Replace(" Email TEXT", " NotUsed2 TEXT CHECK(NotUsed2 IS NULL)");
      tableInstructor = tableInstructor.Replace(" LastName TEXT", " NotUsed3 TEXT CHECK(NotUsed3 IS NULL)");
      tableInstructor = tableInstructor.Replace(" PhoneNumber TEXT", " NotUsed4 TEXT CHECK(NotUsed4 IS NULL)");
      // Facility is matched with its INTEGER type, unlike the TEXT columns above.
      tableInstructor = tableInstructor.Replace(" Facility INTEGER", " NotUsed5 INTEGER CHECK(NotUsed5 IS NULL)");

      // Direct UPDATEs of SQLITE_MASTER are only accepted while writable_schema is on.
      DB.ExecuteNonQuery("PRAGMA writable_schema = TRUE");
      // Both tables are rewritten while writable_schema is on, and only then is the version
      // bumped.
      SetTableDefinition("Student", tableStudent);
      SetTableDefinition("Instructor", tableInstructor);
      DB.ExecuteScalar($"PRAGMA schema_version = {schemaVersion +1};");
      // Switched off right after the two edits, so no later statement can write to SQLITE_MASTER.
      DB.ExecuteNonQuery("PRAGMA writable_schema = FALSE");
      
      // PRAGMA integrity_check is just for check, not shared with any other script
      List<string> result = DB.ExecuteQueryToStrings("PRAGMA integrity_check(1)");
      // The argument 1 caps the check at one reported row. A healthy database returns the single
      // row "ok", and an empty result does not throw.
      if(result.Count > 0 && result[0] != "ok")
      {
        // The message starts with the step name followed by the first problem SQLite reported.
        throw new System.InvalidOperationException($"{nameof(MigrationStepTo48)} {result[0]}");
      }
    }

    /// <summary>
    /// Looks up the CREATE TABLE text of a table by type and name, with the name escaped for the
    /// quoted literal.
    /// </summary>
    private string GetTableDefinition(string table) => (string) DB.ExecuteScalar("SELECT sql FROM SQLITE_MASTER WHERE type = 'table' AND name = '" + EscapeLiteral(table) +"';");
    
    /// <summary>
    /// Overwrites the sql column of a table's SQLITE_MASTER row. Both the definition and the name
    /// go through EscapeLiteral because the definition can contain quoted text.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1861: Avoid constant arrays as arguments", Justification = "This isn't a perf. bottleneck.")]
    private void SetTableDefinition(string table, string newDefinition) => DB.ExecuteNonQuery($"UPDATE SQLITE_MASTER SET sql='{EscapeLiteral(newDefinition)}' WHERE type = 'table' AND name = '{EscapeLiteral(table)}';");

    /// <summary>
    /// Doubles each single quote, the SQL rule for quotes inside a string literal. For example,
    /// it's becomes it''s. A null input returns null.
    /// </summary>
    private static string EscapeLiteral(string value) => value?.Replace("'", "''");
  }

  /// <summary>
  /// Adds two nullable version columns to Take.
  /// </summary>
  internal sealed class MigrationStepTo49 : MigrationSimpleStep
  {
    /// <summary>
    /// Two statements in one script, each adding one column. Existing rows read NULL for both.
    /// </summary>
    private const string Sql = "Alter TABLE Take ADD ExportApplicationVersion text Default NULL; Alter TABLE Take ADD RecordApplicationVersion text Default NULL; ";

    public MigrationStepTo49(NativeDB db) : base (db, 48, Sql)
    {

    }
  }


  /// <summary>
  /// Adds an integer Activity column to Take.
  /// </summary>
  internal sealed class MigrationStepTo50 : MigrationSimpleStep
  {
    /// <summary>
    /// Existing Take rows read 0 for Activity through the column default.
    /// </summary>
    private const string Sql = "Alter TABLE Take ADD Activity INTEGER Default 0; ";

    public MigrationStepTo50(NativeDB db) : base (db, 49, Sql)
    {

    }
  }

  /// <summary>
  /// Creates StudentSport, which links a Sport value to a StudentID.
  /// </summary>
  internal sealed class MigrationStepTo51 : MigrationSimpleStep
  {
    /// <summary>
    /// StudentSportID is the only key. Nothing stops the same StudentID and Sport pair from
    /// appearing twice.
    /// </summary>
    private const string Sql = "CREATE TABLE StudentSport (StudentSportID  integer not null, Sport INTEGER, StudentID INTEGER, primary key (StudentSportID)) ";

    public MigrationStepTo51(NativeDB db) : base (db, 50, Sql)
    {

    }
  }

  /// <summary>
  /// Creates FavoriteActivity with one Activity value per row.
  /// </summary>
  internal sealed class MigrationStepTo52 : MigrationSimpleStep
  {
    private const string Sql = "CREATE TABLE FavoriteActivity (FavoriteActivityID integer not null, Activity INTEGER, primary key (FavoriteActivityID)) ";

    public MigrationStepTo52(NativeDB db) : base (db, 51, Sql)
    {

    }
  }

  /// <summary>
  /// Creates TestSet and its ordered activity list TestSetActivity.
  /// </summary>
  internal sealed class MigrationStepTo53 : MigrationSimpleStep
  {
    /// <summary>
    /// TestSetActivity refers to TestSet only through the plain TestSetID integer, and TestOrder
    /// holds each activity's position within a set.
    /// </summary>
    private const string Sql =
      "CREATE TABLE TestSet (TestSetID integer not null, Name text not null, Description text, primary key (TestSetID));" +
      "CREATE TABLE TestSetActivity (TestSetActivityID integer not null, TestSetID integer,TestOrder INTEGER,Activity INTEGER,primary key (TestSetActivityID)); ";

    public MigrationStepTo53(NativeDB db) : base (db, 52, Sql)
    {
    }
  }

  /// <summary>
  /// Rebuilds TestSetActivity by renaming it, creating it again, copying the rows back and dropping
  /// the renamed copy.
  /// </summary>
  internal sealed class MigrationStepTo54 : MigrationSimpleStep
  {
    /// <summary>
    /// INSERT ... SELECT * copies by column position, so the new definition must list the same
    /// columns in the same order as the one created by MigrationStepTo53. It does.
    /// </summary>
    private const string Sql = @"ALTER TABLE TestSetActivity RENAME TO TestSetActivity_temp;
CREATE TABLE TestSetActivity (TestSetActivityID integer not null, TestSetID integer,TestOrder INTEGER,Activity INTEGER,primary key (TestSetActivityID));
INSERT INTO TestSetActivity SELECT * FROM TestSetActivity_temp; 
DROP TABLE TestSetActivity_temp;
";

    public MigrationStepTo54(NativeDB db) : base (db, 53, Sql)
    {
    }
  }

  /// <summary>
  /// Adds ordering and variation columns to Take and a test set name to both session tables.
  /// </summary>
  internal sealed class MigrationStepTo55 : MigrationSimpleStep
  {
    private const string Sql = @"ALTER TABLE Take ADD ActivityOrder INT Default NULL;
ALTER TABLE Take ADD MovementVariation INT Default NULL;
ALTER TABLE Session ADD TestSetName TEXT Default NULL;
ALTER TABLE GroupSession ADD TestSetName TEXT Default NULL;
";

    public MigrationStepTo55(NativeDB db) : base (db, 54, Sql)
    {
    }
  }


  /// <summary>
  /// Adds a Type column to Session and GroupSession with different defaults.
  /// </summary>
  internal sealed class MigrationStepTo56 : MigrationSimpleStep
  {
    /// <summary>
    /// Existing rows read the default of their table, so Session rows get Type 0 and GroupSession
    /// rows get Type 1.
    /// </summary>
    private const string Sql = @"ALTER TABLE Session ADD Type INT Default 0;
ALTER TABLE GroupSession ADD Type INT Default 1;
";

    public MigrationStepTo56(NativeDB db) : base (db, 55, Sql)
    {

    }
  }

  /// <summary>
  /// Creates the first version of the force vector calibration tables, one origin per calibration
  /// and points that refer back by CalibrationID.
  /// </summary>
  internal sealed class MigrationStepTo57 : MigrationSimpleStep
  {
    /// <summary>
    /// Calibrations here carry a VideoClipID, which MigrationStepTo70 later uses as the new
    /// CalibrationID.
    /// </summary>
    private const string Sql = @"CREATE TABLE ForceVectorCalibration
                 (CalibrationID INTEGER NOT NULL,
                  OriginX NUMERIC,
                  OriginY NUMERIC,
                  VideoClipID INTEGER,
                  PRIMARY KEY (CalibrationID));

          CREATE TABLE ForceVectorCalibrationPoint
                 (CalibrationPointID INTEGER NOT NULL,
                  PointX NUMERIC,
                  PointY NUMERIC,
                  CalibrationID INTEGER,
                  PRIMARY KEY (CalibrationPointID));";

    public MigrationStepTo57(NativeDB db) : base (db, 56, Sql)
    {

    }
  }

  /// <summary>
  /// Adds a LastUpdate timestamp to ForceVectorCalibration.
  /// </summary>
  internal sealed class MigrationStepTo58 : MigrationSimpleStep
  {
    /// <summary>
    /// Existing calibrations read NULL. In MigrationStepTo70 these rows sort after any row that has
    /// a value when ordered by LastUpdate DESC.
    /// </summary>
    private const string Sql = "ALTER TABLE ForceVectorCalibration ADD LastUpdate DATETIME DEFAULT NULL;";

    public MigrationStepTo58(NativeDB db) : base (db, 57, Sql)
    {

    }
  }

  internal sealed class MigrationStepTo59 : MigrationSimpleStep
  {
    /// <summary>
    /// Only rows with both origin coordinates equal to 0 are deleted. A row with one non-zero
    /// coordinate is kept, and so is a row where either coordinate is NULL.
    /// </summary>
    private const string Sql = "DELETE FROM ForceVectorCalibration WHERE OriginX = 0 AND OriginY = 0;";

    /// <summary>
    ///  Removes force vector calibrations without a set origin.
    ///  This table has a corresponding migration step MigrationStepTo57.
    /// </summary>
    public MigrationStepTo59(NativeDB db) : base(db, 58, Sql)
    {
    }
  }


  /// <summary>
  /// Adds pre-trigger and post-trigger durations to Take as tick counts.
  /// </summary>
  internal sealed class MigrationStepTo60 : MigrationSimpleStep
  {
    private const string Sql = @"ALTER TABLE Take ADD BeforeTriggerDurationTicks INTEGER DEFAULT NULL;
                                 ALTER TABLE Take ADD AfterTriggerDurationTicks INTEGER DEFAULT NULL;";

    public MigrationStepTo60(NativeDB db) : base (db, 59, Sql)
    {

    }
  }

  /// <summary>
  /// Adds a nullable weight in kilograms to Take.
  /// </summary>
  internal sealed class MigrationStepTo61 : MigrationSimpleStep
  {
    private const string Sql = "ALTER TABLE Take ADD UserWeightKg REAL DEFAULT NULL;";

    public MigrationStepTo61(NativeDB db) : base (db, 60, Sql)
    {

    }
  }

  /// <summary>
  /// Adds a ReadOnly flag to Student.
  /// </summary>
  internal sealed class MigrationStepTo62 : MigrationSimpleStep
  {
    /// <summary>
    /// Existing students read 0.
    /// </summary>
    private const string Sql = "ALTER TABLE Student ADD ReadOnly INTEGER DEFAULT 0;";

    public MigrationStepTo62(NativeDB db) : base (db, 61, Sql)
    {

    }
  }

  /// <summary>
  /// Adds video size, duration, resolution and frame data to VideoClip.
  /// </summary>
  internal sealed class MigrationStepTo63 : MigrationSimpleStep
  {
    /// <summary>
    /// SQLite only accepts ADD COLUMN with NOT NULL when a non-null default is given, so each
    /// column gets DEFAULT 0 and existing clips read 0.
    /// </summary>
    private const string Sql = @"
ALTER TABLE VideoClip ADD SizeHeight INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD SizeWidth INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD DurationTicks INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD ResolutionTicks INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD FrameRate NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE VideoClip ADD TotalFrames INTEGER NOT NULL DEFAULT 0;
";

    public MigrationStepTo63(NativeDB db) : base (db, 62, Sql)
    {

    }
  }


  // Nov 17, 2022 - Adding TakeStats table
  internal sealed class MigrationStepTo64 : MigrationSimpleStep
  {
    /// <summary>
    /// TakeID is the primary key, so each take has at most one row of counters.
    /// </summary>
    private const string Sql = @"CREATE TABLE TakeStats
         (TakeID INTEGER NOT NULL,
          Opened INTEGER,
          PlayedBack INTEGER,
          Shared INTEGER,
          Exported INTEGER,
          Uploaded INTEGER,
          PRIMARY KEY (TakeID));
";

    public MigrationStepTo64(NativeDB db) : base (db, 63, Sql)
    {

    }
  }

  // Nov 23, 2022 - Adding TakeCollect table
  internal sealed class MigrationStepTo65 : MigrationSimpleStep
  {
    /// <summary>
    /// One row per take, keyed by TakeID.
    /// </summary>
    private const string Sql = @"CREATE TABLE TakeCollect
         (TakeID INTEGER NOT NULL,
          Indicator INTEGER,
          Stage INTEGER,
          Size INTEGER,
          LastUpdate DATETIME,
          PRIMARY KEY (TakeID));
";

    public MigrationStepTo65(NativeDB db) : base (db, 64, Sql)
    {

    }
  }

  // Nov 30, 2022 - Adding DataVisualsCalibrationHistory table
  internal sealed class MigrationStepTo66 : MigrationSimpleStep
  {
    /// <summary>
    /// CreatedAt defaults to SQLite's CURRENT_TIMESTAMP, a UTC text value set when the row is
    /// inserted.
    /// </summary>
    private const string Sql = @"CREATE TABLE DataVisualsCalibrationHistory (
        DataVisualsCalibrationHistoryID INTEGER NOT NULL,
        Calibration BLOB,
        TakeID INTEGER NOT NULL,
        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
        PRIMARY KEY (DataVisualsCalibrationHistoryID));
";

    public MigrationStepTo66(NativeDB db) : base (db, 65, Sql)
    {

    }
  }

  // Feb 06 2023 - Id for each generation of the hardware
  internal sealed class MigrationStepTo67 : MigrationSimpleStep
  {
    /// <summary>
    /// The order matters: the new table is filled from HardwareData.MotionPlateVersion under the
    /// same HardwareDataID before that column is dropped. Gap starts as NULL.
    /// </summary>
    private const string Sql = @"
        CREATE TABLE SensorPlateData (
               HardwareDataID INTEGER NOT NULL,
               Version INTEGER,
               Gap NUMERIC,
               PRIMARY KEY (HardwareDataID));

        INSERT INTO SensorPlateData (HardwareDataID, Version)
        SELECT HardwareDataID, MotionPlateVersion
          FROM HardwareData;

        ALTER TABLE HardwareData
        DROP COLUMN MotionPlateVersion;
";

    public MigrationStepTo67(NativeDB db) : base (db, 66, Sql)
    {
    }
  }

  // April 06 2023 - Add MotionCapture Table
  internal sealed class MigrationStepTo68 : MigrationSimpleStep
  {
    /// <summary>
    /// At this step, capture data is tied to a video clip through VideoClipID.
    /// </summary>
    private const string Sql = @"
        CREATE TABLE MotionCapture (
               MotionCaptureID INTEGER NOT NULL,
               VideoClipID INTEGER NOT NULL,
               BvhFilePath TEXT NOT NULL,
               PRIMARY KEY (MotionCaptureID));";

    public MigrationStepTo68(NativeDB db) : base (db, 67, Sql)
    {
    }
  }
  
  // May 14 2023 - MotionCapture was added as child from HardwareData
  // VideoClipID that is not necessary now, will be removed  
  internal sealed class MigrationStepTo69 : MigrationSimpleStep
  {
    /// <summary>
    /// The order matters: HardwareDataID is filled from the linked VideoClip before VideoClipID is
    /// dropped. A capture with no matching clip gets NULL.
    /// </summary>
    private const string Sql = @"
        ALTER TABLE MotionCapture
        ADD HardwareDataID INT;

        UPDATE MotionCapture
        SET HardwareDataID = (SELECT vc.HardwareDataID
        FROM VideoClip vc
        WHERE vc.VideoClipID = MotionCapture.VideoClipID);

        ALTER TABLE MotionCapture
        DROP COLUMN VideoClipID;
";

    public MigrationStepTo69(NativeDB db) : base (db, 68, Sql)
    {
    }
  }

  /// <summary>
  /// Rebuilds the force vector calibration tables so they are keyed by video clip, keeping the old
  /// tables under _toBeDeleted names.
  /// </summary>
  internal sealed class MigrationStepTo70 : MigrationSimpleStep
  {
    /// <summary>
    /// For each VideoClipID, only calibrations with exactly four points are considered. The newest
    /// LastUpdate wins, and ties go to the higher CalibrationID. The winner is stored with
    /// CalibrationID set to its VideoClipID, and its points are copied under that id. For example,
    /// if clip 7 has calibration 10 with four points, 11 with four points and 12 with three, and 11
    /// and 12 share the latest LastUpdate, calibration 11 becomes calibration 7. Copied points omit
    /// CalibrationPointID, so SQLite assigns new ids.
    /// </summary>
    private const string Sql = @"
        -- RENAME TABLES TO BE DELETED IN THE FUTURE AND KEEP IT AS BACKUP --
        ALTER TABLE ForceVectorCalibration RENAME TO ForceVectorCalibration_toBeDeleted;
        ALTER TABLE ForceVectorCalibrationPoint RENAME TO ForceVectorCalibrationPoint_toBeDeleted;

        -- CREATE TABLES WITH CORRECT STRUCTURE --
        CREATE TABLE ForceVectorCalibration (
            CalibrationID INTEGER  NOT NULL,
            OriginX       NUMERIC,
            OriginY       NUMERIC,
            LastUpdate    DATETIME DEFAULT NULL,
            PRIMARY KEY (CalibrationID)
        );

        CREATE TABLE ForceVectorCalibrationPoint (
            CalibrationPointID INTEGER NOT NULL,
            PointX NUMERIC,
            PointY NUMERIC,
            CalibrationID INTEGER,
            PRIMARY KEY (CalibrationPointID)
        );

        -- CREATE TEMPORARY INDEXES TO IMPROVE PERFORMANCE DURING DATA MIGRATION --
        CREATE INDEX idx_FVC_toBeDeleted_CalibrationID ON ForceVectorCalibration_toBeDeleted (CalibrationID);
        CREATE INDEX idx_FVCP_toBeDeleted_CalibrationID ON ForceVectorCalibrationPoint_toBeDeleted (CalibrationID);
        CREATE INDEX idx_FVC_toBeDeleted_VideoClipID ON ForceVectorCalibration_toBeDeleted (VideoClipID);

        -- COPY DATA TO ForceVectorCalibration --
        INSERT INTO ForceVectorCalibration (CalibrationID, OriginX, OriginY, LastUpdate)
        SELECT VideoClipID, OriginX, OriginY, LastUpdate
        FROM (
          SELECT main.VideoClipID, main.OriginX, main.OriginY, main.LastUpdate,
             ROW_NUMBER() OVER (
               PARTITION BY main.VideoClipID
               ORDER BY main.LastUpdate DESC, main.CalibrationID DESC
             ) AS row_num
          FROM ForceVectorCalibration_toBeDeleted main
          JOIN (
            SELECT CalibrationID, COUNT(*) AS child_count
            FROM ForceVectorCalibrationPoint_toBeDeleted
            GROUP BY CalibrationID
            HAVING COUNT(*) = 4
          ) child_counts ON main.CalibrationID = child_counts.CalibrationID
          ) WHERE row_num = 1;


        -- COPY DATA TO ForceVectorCalibrationPoint --
        INSERT INTO ForceVectorCalibrationPoint (CalibrationID, PointX, PointY)
        SELECT VideoClipID, PointX, PointY FROM (
        WITH selected_parents AS (
         SELECT *
        FROM (
          SELECT main.CalibrationID, main.VideoClipID, main.LastUpdate,
             ROW_NUMBER() OVER (
               PARTITION BY main.VideoClipID
               ORDER BY main.LastUpdate DESC, main.CalibrationID DESC
             ) AS row_num
          FROM ForceVectorCalibration_toBeDeleted main
          JOIN (
            SELECT CalibrationID, COUNT(*) AS child_count
            FROM ForceVectorCalibrationPoint_toBeDeleted
            GROUP BY CalibrationID
            HAVING COUNT(*) = 4
          ) child_counts ON main.CalibrationID = child_counts.CalibrationID) WHERE row_num = 1
        )
        SELECT
          sp.VideoClipID AS VideoClipID,
          c.CalibrationID AS Old_CalibrationID,
          c.PointX,
          c.PointY
        FROM selected_parents sp
        JOIN ForceVectorCalibrationPoint_toBeDeleted c ON sp.CalibrationID = c.CalibrationID);

        -- DROP TEMPORARY INDEXES AFTER MIGRATION --
        DROP INDEX IF EXISTS idx_FVC_toBeDeleted_CalibrationID;
        DROP INDEX IF EXISTS idx_FVCP_toBeDeleted_CalibrationID;
        DROP INDEX IF EXISTS idx_FVC_toBeDeleted_VideoClipID;
";

    public MigrationStepTo70(NativeDB db) : base (db, 69, Sql)
    {
    }
  }

  /// <summary>
  /// Adds a nullable DeviceLayoutId to SensorPlateData.
  /// </summary>
  internal sealed class MigrationStepTo71 : MigrationSimpleStep
  {
    private const string Sql = @"
        -- Add DeviceLayoutId column as nullable
        ALTER TABLE SensorPlateData
        ADD COLUMN DeviceLayoutId TEXT NULL;
";

    public MigrationStepTo71(NativeDB db) : base(db, 70, Sql)
    {
    }
  }

  // July 31, 2023 - Modify the structure of TakeCollect table and move criteria from logic to data
  internal sealed class MigrationStepTo72 : MigrationSimpleStep
  {
    /// <summary>
    /// The order matters: Criteria is filled from Indicator before Indicator is dropped. For
    /// example, Indicator 2 becomes 'Most Shared Take', and 7 or NULL match no WHEN branch and fall
    /// to 'Random Take'.
    /// </summary>
    private const string Sql = @"
        -- Step 1: Add the new 'Criteria' column to the 'TakeCollect' table
        ALTER TABLE TakeCollect ADD COLUMN Criteria TEXT;

        -- Step 2: Update the 'Criteria' column based on the 'Indicator' column
        UPDATE TakeCollect
        SET Criteria = CASE Indicator
            WHEN 0 THEN 'Most Played Take'
            WHEN 1 THEN 'Most Opened Take'
            WHEN 2 THEN 'Most Shared Take'
            WHEN 3 THEN 'Most Uploaded Take'
            WHEN 4 THEN 'Most Exported Take'
            ELSE 'Random Take'
        END;

        -- Step 3: Drop not necessary column
        ALTER TABLE TakeCollect
        DROP COLUMN Indicator;
";

    public MigrationStepTo72(NativeDB db) : base(db, 71, Sql)
    {
    }
  }
}
