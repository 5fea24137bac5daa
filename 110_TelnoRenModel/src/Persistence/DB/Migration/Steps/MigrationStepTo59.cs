namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 59
    /// </summary>
    internal sealed class MigrationStepTo59 : MigrationSimpleStep
    {
        /// <summary>
        /// Removes calibrations whose origin is exactly 0,0; their points in
        /// ForceVectorCalibrationPoint are not deleted here.
        /// </summary>
        private const string Sql = @"DELETE FROM ForceVectorCalibration WHERE OriginX = 0 AND OriginY = 0;";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo59"/> class.
        /// </summary>
        public MigrationStepTo59(NativeDB db) : base(db, 58, Sql)
        {
        }
    }
}
