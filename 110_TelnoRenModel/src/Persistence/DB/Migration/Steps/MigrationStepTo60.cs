namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 60
    /// </summary>
    internal sealed class MigrationStepTo60 : MigrationSimpleStep
    {
        /// <summary>
        /// Both durations start as NULL on existing takes, meaning no stored trigger window.
        /// </summary>
        private const string Sql = @"ALTER TABLE Take ADD BeforeTriggerDurationTicks INTEGER DEFAULT NULL;
                                 ALTER TABLE Take ADD AfterTriggerDurationTicks INTEGER DEFAULT NULL;";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo60"/> class.
        /// </summary>
        public MigrationStepTo60(NativeDB db) : base(db, 59, Sql)
        {
        }
    }
}
