namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 49
    /// </summary>
    internal sealed class MigrationStepTo49 : MigrationSimpleStep
    {
        /// <summary>
        /// Both columns start as NULL for existing takes, so readers must treat NULL as an unknown
        /// application version.
        /// </summary>
        private const string Sql = @"Alter TABLE Take ADD ExportApplicationVersion text Default NULL; Alter TABLE Take ADD RecordApplicationVersion text Default NULL; ";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo49"/> class.
        /// </summary>
        public MigrationStepTo49(NativeDB db) : base(db, 48, Sql)
        {
        }
    }
}
