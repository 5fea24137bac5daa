/*
 * Moves the plate version out of HardwareData into a new SensorPlateData table keyed by the same
 * HardwareDataID.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 67
    /// </summary>
    internal sealed class MigrationStepTo67 : MigrationSimpleStep
    {
        /// <summary>
        /// The copy must run before DROP COLUMN removes its source; it creates one row per
        /// HardwareData row, and Gap stays NULL in each.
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

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo67"/> class.
        /// </summary>
        public MigrationStepTo67(NativeDB db) : base(db, 66, Sql)
        {
        }
    }
}
