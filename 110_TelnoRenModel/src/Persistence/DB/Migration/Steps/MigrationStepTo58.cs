namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 58
    /// </summary>
    internal sealed class MigrationStepTo58 : MigrationSimpleStep
    {
        /// <summary>
        /// Rows created before this version have a NULL LastUpdate.
        /// </summary>
        private const string Sql = @"ALTER TABLE ForceVectorCalibration ADD LastUpdate DATETIME DEFAULT NULL;";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo58"/> class.
        /// </summary>
        public MigrationStepTo58(NativeDB db) : base(db, 57, Sql)
        {
        }
    }
}
