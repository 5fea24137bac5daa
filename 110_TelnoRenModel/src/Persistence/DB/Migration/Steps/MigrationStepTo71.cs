namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 71
    /// </summary>
    internal sealed class MigrationStepTo71 : MigrationSimpleStep
    {
        /// <summary>
        /// Existing sensor plate rows start with a NULL layout id.
        /// </summary>
        private const string Sql = @"
        -- Add DeviceLayoutId column as nullable
        ALTER TABLE SensorPlateData
        ADD COLUMN DeviceLayoutId TEXT NULL;
";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo71"/> class.
        /// </summary>
        public MigrationStepTo71(NativeDB db) : base(db, 70, Sql)
        {
        }
    }
}
