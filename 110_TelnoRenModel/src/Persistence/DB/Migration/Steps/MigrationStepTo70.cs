/*
 * Reshapes the force-vector calibration tables so each video clip has at most one calibration,
 * stored with the clip's ID as its CalibrationID. The old tables are renamed and kept with their
 * data, new tables without VideoClipID are created, temporary indexes speed the joins, the chosen
 * calibrations and their points are copied, and the indexes are dropped. The renames must free the
 * names before CREATE, and the points query repeats the parent selection so both copies pick the
 * same calibration.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 70
    /// </summary>
    internal sealed class MigrationStepTo70 : MigrationSimpleStep
    {
        /// <summary>
        /// A calibration is carried over only if it has exactly four points. Among those,
        /// ROW_NUMBER keeps the newest LastUpdate for each VideoClipID, with ties going to the
        /// higher CalibrationID; NULL dates sort last under DESC. Example: clip 7 has calibrations
        /// 10 (4 points, later date), 11 (3 points) and 12 (4 points, earlier date); 10 is kept, so
        /// the copy writes calibration 7 and 10's four points with CalibrationID 7.
        /// CalibrationPointID is not supplied, so SQLite assigns it as the rowid. Old_CalibrationID
        /// is selected but not inserted. Clips with no qualifying calibration get no row.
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

    /// <summary>
    /// Initializes a new instance of the <see cref="MigrationStepTo70"/> class.
    /// </summary>
    public MigrationStepTo70(NativeDB db) : base(db, 69, Sql)
        {
        }
    }
}
