namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 61
    /// </summary>
    internal sealed class MigrationStepTo61 : MigrationSimpleStep
    {
        /// <summary>
        /// NULL means no weight was stored for the take.
        /// </summary>
        private const string Sql = @"ALTER TABLE Take ADD UserWeightKg REAL DEFAULT NULL;";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo61"/> class.
        /// </summary>
        public MigrationStepTo61(NativeDB db) : base(db, 60, Sql)
        {
        }
    }
}
