namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 62
    /// </summary>
    internal sealed class MigrationStepTo62 : MigrationSimpleStep
    {
        /// <summary>
        /// Existing students get 0 here, so they stay editable unless changed later.
        /// </summary>
        private const string Sql = @"ALTER TABLE Student ADD ReadOnly INTEGER DEFAULT 0;";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo62"/> class.
        /// </summary>
        public MigrationStepTo62(NativeDB db) : base(db, 61, Sql)
        {
        }
    }
}
