/*
 * Adds two tables for force-vector calibrations: one row per calibration with an origin and a
 * video clip, and its points linked back by CalibrationID.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 57
    /// </summary>
    internal sealed class MigrationStepTo57 : MigrationSimpleStep
    {
        /// <summary>
        /// No foreign keys are declared, so points are tied to a calibration, and a calibration to
        /// a clip, only by matching ID values.
        /// </summary>
        private const string Sql =
            @"CREATE TABLE ForceVectorCalibration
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

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo57"/> class.
        /// </summary>
        public MigrationStepTo57(NativeDB db) : base(db, 56, Sql)
        {
        }
    }
}
