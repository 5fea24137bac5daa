namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 66
    /// </summary>
    internal sealed class MigrationStepTo66 : MigrationSimpleStep
    {
        /// <summary>
        /// CreatedAt is filled by SQLite in UTC when the insert omits it; several history rows may
        /// share one TakeID.
        /// </summary>
        private const string Sql = @"CREATE TABLE DataVisualsCalibrationHistory (
        DataVisualsCalibrationHistoryID INTEGER NOT NULL,
        Calibration BLOB,
        TakeID INTEGER NOT NULL,
        CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP,
        PRIMARY KEY (DataVisualsCalibrationHistoryID));
";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo66"/> class.
        /// </summary>
        public MigrationStepTo66(NativeDB db) : base(db, 65, Sql)
        {
        }
    }
}
