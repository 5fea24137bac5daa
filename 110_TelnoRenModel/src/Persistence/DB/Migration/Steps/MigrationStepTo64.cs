namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 64
    /// </summary>
    internal sealed class MigrationStepTo64 : MigrationSimpleStep
    {
        /// <summary>
        /// One row per take keyed by TakeID; the counters have no default, so a freshly inserted
        /// row holds NULL until set.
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

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo64"/> class.
        /// </summary>
        public MigrationStepTo64(NativeDB db) : base(db, 63, Sql)
        {
        }
    }
}
