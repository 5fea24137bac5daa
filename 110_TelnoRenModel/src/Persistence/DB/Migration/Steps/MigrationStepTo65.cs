namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 65
    /// </summary>
    internal sealed class MigrationStepTo65 : MigrationSimpleStep
    {
        /// <summary>
        /// Keyed by TakeID, so each take holds at most one row here.
        /// </summary>
        private const string Sql = @"CREATE TABLE TakeCollect
         (TakeID INTEGER NOT NULL,
          Indicator INTEGER,
          Stage INTEGER,
          Size INTEGER,
          LastUpdate DATETIME,
          PRIMARY KEY (TakeID));
";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo65"/> class.
        /// </summary>
        public MigrationStepTo65(NativeDB db) : base(db, 64, Sql)
        {
        }
    }
}
